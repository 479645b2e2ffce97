/*
 * Defines a mutable, nested data model for one VAT deduction record. It holds header fields (id,
 * status, numbers, tax id, year, period) and five sections: turnover as supplier, turnover as
 * recipient, VAT for import, VAT paid to farmers, and corrections of deductible VAT. Most
 * sub-sections split their amounts into a 20 percent slot and a 10 percent slot. Each slot is a
 * leaf class of nullable decimal base and VAT amounts per document kind. Constructors build the
 * whole graph up front, so callers can assign leaf amounts through long property chains without
 * null checks.
 */
namespace EFaktureLinkRS
{
    /// <summary>
    /// Root of the record. Its header fields are plain strings and ints with no validation or
    /// format rules here. Only the section objects are built by the constructor.
    /// </summary>
    class EvidencijaPrethodnogPDV
    {
        public int Id { get; set; }
        public string Status { get; set; }
        public string CalculationNumber { get; set; }
        public string VatDeductionRecordNumber { get; set; }
        public string TaxId { get; set; }
        public int Year { get; set; }
        public string VatPeriodRange { get; set; }
        public string VatPeriod { get; set; }
        /// <summary>
        /// The accessor order (set before get) has no effect; it behaves like the other
        /// auto-properties.
        /// </summary>
        public TurnoverAsSupplier TurnoverAsSupplier { set; get; }
        public TurnoverAsRecipient TurnoverAsRecipient { get; set; }
        public VatForImport VatForImport { get; set; }
        public VatPaidToFarmer VatPaidToFarmer { get; set; }
        public CorrectionOfDeductibleVat CorrectionOfDeductibleVat { get; set; }

        /// <summary>
        /// Fills every section and sub-section on both sides, so a new record has no null branch
        /// anywhere down to the leaves. Leaf amounts stay null until assigned, so an unset amount
        /// is a different value from an explicit zero.
        /// </summary>
        public EvidencijaPrethodnogPDV()
        {
            // Both side objects must exist before the following lines assign into them; moving
            // these two lines lower would throw NullReferenceException. TurnoverAsSupplier and
            // TurnoverAsRecipient have no constructors of their own.
            TurnoverAsSupplier = new TurnoverAsSupplier();
            TurnoverAsRecipient = new TurnoverAsRecipient();
            TurnoverAsSupplier.FirstTransferOfTheRightToDispose = new FirstTransferOfTheRightToDispose();
            // The supplier side uses the classes with the 2 suffix, plus
            // FirstTransferOfTheRightToDispose. Their leaves are TurnoverAtRate or
            // TurnoverAtRate2, with Invoice, FiscalInvoice and Other columns.
            TurnoverAsSupplier.TurnoverExceptForTransferOfTheRight = new TurnoverExceptForTransferOfTheRight2();
            TurnoverAsSupplier.IncreaseOfBaseIeVat = new IncreaseOfBaseIeVat2();
            TurnoverAsSupplier.DecreaseOfBaseIeVat = new DecreaseOfBaseIeVat2();
            TurnoverAsSupplier.FeePaidBeforeTurnoverIePrepayment = new FeePaidBeforeTurnoverIePrepayment2();
            TurnoverAsSupplier.DecreaseOfPrepayment = new DecreaseOfPrepayment();
            // The recipient side uses the classes without the suffix. Their leaves are
            // TurnoverAtRate3 or TurnoverAtRate4, with InternalInvoiceForeigner and
            // InternalInvoiceVatPayer columns.
            TurnoverAsRecipient.TransferOfTheRightToDispose = new TransferOfTheRightToDispose();
            TurnoverAsRecipient.TurnoverExceptForTransferOfTheRight = new TurnoverExceptForTransferOfTheRight();
            TurnoverAsRecipient.IncreaseOfBaseIeVat = new IncreaseOfBaseIeVat();
            TurnoverAsRecipient.DecreaseOfBaseIeVat = new DecreaseOfBaseIeVat();
            TurnoverAsRecipient.FeePaidBeforeTurnoverIePrepayment = new FeePaidBeforeTurnoverIePrepayment();
            // The recipient side reuses the same DecreaseOfPrepayment type as the supplier side,
            // so its leaves carry Invoice and FiscalInvoice columns rather than internal-invoice
            // ones. Each side still gets its own instance, so values do not leak between them.
            TurnoverAsRecipient.DecreaseOfPrepayment = new DecreaseOfPrepayment();
            // These three sections are created last. Nothing depends on their order relative to
            // the turnover sections.
            VatForImport = new VatForImport();
            VatPaidToFarmer = new VatPaidToFarmer();
            CorrectionOfDeductibleVat = new CorrectionOfDeductibleVat();
        }
    }

    /// <summary>
    /// This class has no constructor, so a standalone instance has all six sub-sections null until
    /// someone assigns them, as the root constructor does.
    /// </summary>
    public class TurnoverAsSupplier
    {
        public FirstTransferOfTheRightToDispose FirstTransferOfTheRightToDispose { get; set; }
        public TurnoverExceptForTransferOfTheRight2 TurnoverExceptForTransferOfTheRight { get; set; }
        public IncreaseOfBaseIeVat2 IncreaseOfBaseIeVat { get; set; }
        public DecreaseOfBaseIeVat2 DecreaseOfBaseIeVat { get; set; }
        public FeePaidBeforeTurnoverIePrepayment2 FeePaidBeforeTurnoverIePrepayment { get; set; }
        public DecreaseOfPrepayment DecreaseOfPrepayment { get; set; }
    }

    /// <summary>
    /// Same shape as TurnoverAsSupplier, but most members are typed with the unsuffixed classes. It
    /// also needs its sub-sections assigned from outside.
    /// </summary>
    public class TurnoverAsRecipient
    {
        public TransferOfTheRightToDispose TransferOfTheRightToDispose { get; set; }
        public TurnoverExceptForTransferOfTheRight TurnoverExceptForTransferOfTheRight { get; set; }
        public IncreaseOfBaseIeVat IncreaseOfBaseIeVat { get; set; }
        public DecreaseOfBaseIeVat DecreaseOfBaseIeVat { get; set; }
        public FeePaidBeforeTurnoverIePrepayment FeePaidBeforeTurnoverIePrepayment { get; set; }
        public DecreaseOfPrepayment DecreaseOfPrepayment { get; set; }
    }

    /// <summary>
    /// Recipient counterpart of FirstTransferOfTheRightToDispose. Its rate slots are
    /// TurnoverAtRate3 leaves, not TurnoverAtRate.
    /// </summary>
    public class TransferOfTheRightToDispose
    {
        public TurnoverAtRate3 TurnoverAtRateOf20Percent { get; set; }
        public TurnoverAtRate3 TurnoverAtRateOf10Percent { get; set; }

        public TransferOfTheRightToDispose()
        {
            this.TurnoverAtRateOf20Percent = new TurnoverAtRate3();
            this.TurnoverAtRateOf10Percent = new TurnoverAtRate3();
        }
    }

    /// <summary>
    /// Leaf used by most supplier-side sections: base and VAT per document kind, their totals, and
    /// a deducted VAT amount. Totals are ordinary settable properties, not computed, so nothing
    /// keeps them in step with the parts. For example, Invoice_Base 100 and FiscalInvoice_Base 50
    /// leave Total_Base null until someone sets it to 150.
    /// </summary>
    public class TurnoverAtRate
    {
        public decimal? Invoice_Base { get; set; }
        public decimal? Invoice_Vat { get; set; }
        public decimal? FiscalInvoice_Base { get; set; }
        public decimal? FiscalInvoice_Vat { get; set; }
        public decimal? OtherInvoice_Base { get; set; }
        public decimal? OtherInvoice_Vat { get; set; }
        public decimal? Total_Base { get; set; }
        public decimal? Total_Vat { get; set; }
        /// <summary>
        /// Deduction_Vat is independent of Total_Vat here. The class does not cap or derive it from
        /// the VAT columns.
        /// </summary>
        public decimal? Deduction_Vat { get; set; }
    }

    /// <summary>
    /// Recipient-side leaf with two internal-invoice columns instead of three document kinds. Its
    /// member set matches PrepaymentForTurnoverAtRate exactly, though the two are separate types
    /// and not interchangeable.
    /// </summary>
    public class TurnoverAtRate3
    {
        public decimal? InternalInvoiceForeigner_Base { get; set; }
        public decimal? InternalInvoiceForeigner_Vat { get; set; }
        public decimal? InternalInvoiceVatPayer_Base { get; set; }
        public decimal? InternalInvoiceVatPayer_Vat { get; set; }
        public decimal? Total_Base { get; set; }
        public decimal? Total_Vat { get; set; }
        public decimal? Deduction_Vat { get; set; }
    }

    /// <summary>
    /// Leaf for supplier-side base decreases. It has four document kinds including
    /// OtherReductionDocuments, and no Deduction_Vat. Its member set matches
    /// PrepaymentForTurnoverAtRate2.
    /// </summary>
    public class TurnoverAtRate2
    {
        public decimal? Invoice_Base { get; set; }
        public decimal? Invoice_Vat { get; set; }
        public decimal? FiscalInvoice_Base { get; set; }
        public decimal? FiscalInvoice_Vat { get; set; }
        public decimal? OtherReductionDocuments_Base { get; set; }
        public decimal? OtherReductionDocuments_Vat { get; set; }
        public decimal? OtherDocumentation_Base { get; set; }
        public decimal? OtherDocumentation_Vat { get; set; }
        public decimal? Total_Base { get; set; }
        public decimal? Total_Vat { get; set; }
    }

    /// <summary>
    /// Leaf for recipient-side base decreases. It carries only base amounts plus a single
    /// ReductionOfDeductibleVat_Vat figure, with no per-column VAT and no VAT total.
    /// </summary>
    public class TurnoverAtRate4
    {
        public decimal? InternalInvoiceForeigner_Base { get; set; }
        public decimal? InternalInvoiceVatPayer_Base { get; set; }
        public decimal? Total_Base { get; set; }
        public decimal? ReductionOfDeductibleVat_Vat { get; set; }
    }

    /// <summary>
    /// Every sub-section has exactly two rate slots, 20 and 10 percent. A new rate would need a
    /// property and a constructor line in each sub-section class.
    /// </summary>
    public class FirstTransferOfTheRightToDispose
    {
        public TurnoverAtRate TurnoverAtRateOf20Percent { get; set; }
        public TurnoverAtRate TurnoverAtRateOf10Percent { get; set; }

        /// <summary>
        /// Creating both slots here is what lets the root constructor stop at the sub-section level
        /// and still leave no null leaves.
        /// </summary>
        public FirstTransferOfTheRightToDispose()
        {
            this.TurnoverAtRateOf20Percent = new TurnoverAtRate();
            this.TurnoverAtRateOf10Percent = new TurnoverAtRate();
        }
    }

    public class TurnoverExceptForTransferOfTheRight
    {
        public TurnoverAtRate3 TurnoverAtRateOf20Percent { get; set; }
        public TurnoverAtRate3 TurnoverAtRateOf10Percent { get; set; }

        public TurnoverExceptForTransferOfTheRight()
        {
            this.TurnoverAtRateOf20Percent = new TurnoverAtRate3();
            this.TurnoverAtRateOf10Percent = new TurnoverAtRate3();
        }
    }

    /// <summary>
    /// Supplier-side variant of TurnoverExceptForTransferOfTheRight. It has the same property names
    /// but TurnoverAtRate leaves, so the two cannot be assigned to each other.
    /// </summary>
    public class TurnoverExceptForTransferOfTheRight2
    {
        public TurnoverAtRate TurnoverAtRateOf20Percent { get; set; }
        public TurnoverAtRate TurnoverAtRateOf10Percent { get; set; }

        public TurnoverExceptForTransferOfTheRight2()
        {
            this.TurnoverAtRateOf20Percent = new TurnoverAtRate();
            this.TurnoverAtRateOf10Percent = new TurnoverAtRate();
        }
    }

    public class IncreaseOfBaseIeVat
    {
        public TurnoverAtRate3 TurnoverAtRateOf20Percent { get; set; }
        public TurnoverAtRate3 TurnoverAtRateOf10Percent { get; set; }

        public IncreaseOfBaseIeVat()
        {
            this.TurnoverAtRateOf20Percent = new TurnoverAtRate3();
            this.TurnoverAtRateOf10Percent = new TurnoverAtRate3();
        }
    }

    /// <summary>
    /// Supplier-side variant with TurnoverAtRate leaves. The unsuffixed IncreaseOfBaseIeVat uses
    /// TurnoverAtRate3.
    /// </summary>
    public class IncreaseOfBaseIeVat2
    {
        public TurnoverAtRate TurnoverAtRateOf20Percent { get; set; }
        public TurnoverAtRate TurnoverAtRateOf10Percent { get; set; }

        public IncreaseOfBaseIeVat2()
        {
            this.TurnoverAtRateOf20Percent = new TurnoverAtRate();
            this.TurnoverAtRateOf10Percent = new TurnoverAtRate();
        }
    }

    public class DecreaseOfBaseIeVat
    {
        public TurnoverAtRate4 TurnoverAtRateOf20Percent { get; set; }
        public TurnoverAtRate4 TurnoverAtRateOf10Percent { get; set; }

        public DecreaseOfBaseIeVat()
        {
            this.TurnoverAtRateOf20Percent = new TurnoverAtRate4();
            this.TurnoverAtRateOf10Percent = new TurnoverAtRate4();
        }
    }

    /// <summary>
    /// Supplier-side decrease uses TurnoverAtRate2. The recipient-side DecreaseOfBaseIeVat uses
    /// TurnoverAtRate4, so the two sides record decreases with different columns.
    /// </summary>
    public class DecreaseOfBaseIeVat2
    {
        public TurnoverAtRate2 TurnoverAtRateOf20Percent { get; set; }
        public TurnoverAtRate2 TurnoverAtRateOf10Percent { get; set; }

        public DecreaseOfBaseIeVat2()
        {
            this.TurnoverAtRateOf20Percent = new TurnoverAtRate2();
            this.TurnoverAtRateOf10Percent = new TurnoverAtRate2();
        }
    }

    /// <summary>
    /// Unlike the other sub-sections, its slots are named PrepaymentForTurnoverAtRateOf20Percent
    /// and 10Percent rather than TurnoverAtRateOf. Code reading these sections must use these names
    /// for this class and its 2 variant.
    /// </summary>
    public class FeePaidBeforeTurnoverIePrepayment
    {
        public TurnoverAtRate3 PrepaymentForTurnoverAtRateOf20Percent { get; set; }
        public TurnoverAtRate3 PrepaymentForTurnoverAtRateOf10Percent { get; set; }

        public FeePaidBeforeTurnoverIePrepayment()
        {
            this.PrepaymentForTurnoverAtRateOf20Percent = new TurnoverAtRate3();
            this.PrepaymentForTurnoverAtRateOf10Percent = new TurnoverAtRate3();
        }
    }

    public class FeePaidBeforeTurnoverIePrepayment2
    {
        public TurnoverAtRate PrepaymentForTurnoverAtRateOf20Percent { get; set; }
        public TurnoverAtRate PrepaymentForTurnoverAtRateOf10Percent { get; set; }

        public FeePaidBeforeTurnoverIePrepayment2()
        {
            this.PrepaymentForTurnoverAtRateOf20Percent = new TurnoverAtRate();
            this.PrepaymentForTurnoverAtRateOf10Percent = new TurnoverAtRate();
        }
    }

    /// <summary>
    /// The one sub-section type used by both sides. Its leaves are PrepaymentForTurnoverAtRate2 on
    /// supplier and recipient alike.
    /// </summary>
    public class DecreaseOfPrepayment
    {
        public PrepaymentForTurnoverAtRate2 PrepaymentForTurnoverAtRateOf20Percent { get; set; }
        public PrepaymentForTurnoverAtRate2 PrepaymentForTurnoverAtRateOf10Percent { get; set; }

        public DecreaseOfPrepayment()
        {
            this.PrepaymentForTurnoverAtRateOf20Percent = new PrepaymentForTurnoverAtRate2();
            this.PrepaymentForTurnoverAtRateOf10Percent = new PrepaymentForTurnoverAtRate2();
        }
    }

    public class PrepaymentForTurnoverAtRate
    {
        public decimal? InternalInvoiceForeigner_Base { get; set; }
        public decimal? InternalInvoiceForeigner_Vat { get; set; }
        public decimal? InternalInvoiceVatPayer_Base { get; set; }
        public decimal? InternalInvoiceVatPayer_Vat { get; set; }
        public decimal? Total_Base { get; set; }
        public decimal? Total_Vat { get; set; }
        public decimal? Deduction_Vat { get; set; }
    }

    public class PrepaymentForTurnoverAtRate2
    {
        public decimal? Invoice_Base { get; set; }
        public decimal? Invoice_Vat { get; set; }
        public decimal? FiscalInvoice_Base { get; set; }
        public decimal? FiscalInvoice_Vat { get; set; }
        public decimal? OtherReductionDocuments_Base { get; set; }
        public decimal? OtherReductionDocuments_Vat { get; set; }
        public decimal? OtherDocumentation_Base { get; set; }
        public decimal? OtherDocumentation_Vat { get; set; }
        public decimal? Total_Base { get; set; }
        public decimal? Total_Vat { get; set; }
    }

    /// <summary>
    /// Flat section with no rate sub-objects. The totals are set separately, and nothing checks
    /// them against the per-rate values.
    /// </summary>
    public class VatForImport
    {
        public decimal? PaidVatRate20 { get; set; }
        public decimal? PaidDeductibleVatRate20 { get; set; }
        public decimal? PaidVatRate10 { get; set; }
        public decimal? PaidDeductibleVatRate10 { get; set; }
        public decimal? TotalPaidVat { get; set; }
        public decimal? TotalPaidDeductibleVat { get; set; }
    }

    /// <summary>
    /// Flat section with two totals. The deductible amount is not derived from the paid amount.
    /// </summary>
    public class VatPaidToFarmer
    {
        public decimal? TotalVatPaidToFarmer { get; set; }
        public decimal? TotalDeductibleVat { get; set; }
    }

    /// <summary>
    /// Mixes two nested objects, which the constructor creates, with two flat nullable amounts,
    /// which stay null until assigned.
    /// </summary>
    public class CorrectionOfDeductibleVat
    {
        public CorrectionOfDeductibleVatAsIncrease CorrectionOfDeductibleVatAsIncrease { get; set; }
        public CorrectionOfDeductibleVatAsDecrease CorrectionOfDeductibleVatAsDecrease { get; set; }
        public decimal? CorrectionOfDeductibleVatBasedOnCustomsAuthority { get; set; }
        public decimal? CorrectionOfDeductibleVatBasedOnVatPaidToFarmer { get; set; }

        public CorrectionOfDeductibleVat()
        {
            this.CorrectionOfDeductibleVatAsIncrease = new CorrectionOfDeductibleVatAsIncrease();
            this.CorrectionOfDeductibleVatAsDecrease = new CorrectionOfDeductibleVatAsDecrease();
        }
    }

    /// <summary>
    /// Increase and decrease share some property names, but they are separate types. Only the
    /// increase side has Invoice and VatRecord bases, and only the decrease side has the
    /// register-deletion base.
    /// </summary>
    public class CorrectionOfDeductibleVatAsIncrease
    {
        public decimal? VatDeductionBasedOnInvoice { get; set; }
        public decimal? VatDeductionBasedOnEquipmentAndFacilities { get; set; }
        public decimal? VatDeductionBasedOnDecisionOfTaxAuthority { get; set; }
        public decimal? VatDeductionBasedOnIncreaseOfVatDeductionInLastTaxPeriod { get; set; }
        public decimal? VatDeductionBasedOnVatRecord { get; set; }
        public decimal? VatDeductionBasedOnOtherReason { get; set; }
    }

    public class CorrectionOfDeductibleVatAsDecrease
    {
        public decimal? VatDeductionBasedOnEquipmentAndFacilities { get; set; }
        public decimal? VatDeductionBasedOnDecisionOfTaxAuthority { get; set; }
        public decimal? VatDeductionBasedOnIncreaseOfVatDeductionInLastTaxPeriod { get; set; }
        public decimal? VatDeductionBasedOnDeletionRequestFromVatPayersRegister { get; set; }
        public decimal? VatDeductionBasedOnOtherReason { get; set; }
    }

}
