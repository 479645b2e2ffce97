/*
 * Defines data shapes for VAT recording. KomandaPepOdgovorPrijem keeps a received record with
 * every value, dates and amounts included, as text, plus lists of related documents and status
 * history entries. Pep keeps a record with typed nullable numbers and amounts grouped by kind and
 * by a 10 or 20 suffix. No class has behavior beyond auto-properties and one list initializer.
 */
using System.Collections.Generic;

namespace EFaktureLinkRS
{
    class KomandaPepOdgovorPrijem
    {
        public string IndividualVatId { get; set; }
        public string CompanyId { get; set; }
        public string DocumentNumber { get; set; }
        public string VatRecordingStatus { get; set; }
        public string SendDate { get; set; }
        public string TurnoverDate { get; set; }
        public string PaymentDate { get; set; }
        public string DocumentType { get; set; }
        public string TurnoverDescription { get; set; }
        public string TurnoverAmount { get; set; }
        public string VatBaseAmount20 { get; set; }
        public string VatBaseAmount10 { get; set; }
        public string VatAmount { get; set; }
        public string TotalAmount { get; set; }
        public string VatDeductionRight { get; set; }
        /// <summary>
        /// Not initialized, so it is null until assigned and must be checked before iterating; the
        /// same holds for IndividualVatHistories.
        /// </summary>
        public List<RelatedDocument> RelatedDocuments { get; set; }
        public string DocumentDirection { get; set; }
        public string RelatedPartyIdentifier { get; set; }
        public string ForeignDocument { get; set; }
        public string TurnoverDescription20 { get; set; }
        public string TurnoverDescription10 { get; set; }
        public string VatPeriod { get; set; }
        public string InternalInvoiceOption { get; set; }
        public string CalculationNumber { get; set; }
        public string VatRecordingVersion { get; set; }
        public string CreatedDateUtc { get; set; }
        public string StatusChangeDateUtc { get; set; }
        public List<IndividualVatHistory> IndividualVatHistories { get; set; }

    }
    /// <summary>
    /// One history entry: a calculation number with its status and the time of the status change,
    /// all as text.
    /// </summary>
    public class IndividualVatHistory
    {
        public string CalculationNumber { get; set; }
        public string VatRecordingStatus { get; set; }
        public string StatusChangeDate { get; set; }

    }
    /// <summary>
    /// Links a record to another document by its VAT document ID and document number.
    /// </summary>
    public class RelatedDocument
    {
        public string RelatedVatDocumentId { get; set; }
        public string DocumentNumber { get; set; }
    }
    class Pep
    {
        /// <summary>
        /// Nullable ints let a field stay unset (null) rather than default to 0, unlike the ints in
        /// RelatedVatRecords.
        /// </summary>
        public int? Year { get; set; }
        public string CalculationNumber { get; set; }
        public int? VatPeriod { get; set; }
        /// <summary>
        /// Typed as int? here, whereas KomandaPepOdgovorPrijem carries the same-named value as a
        /// string.
        /// </summary>
        public int? IndividualVatId { get; set; }
        public int? VatRecordingStatus { get; set; }
        public string DocumentNumber { get; set; }
        public int? DocumentDirection { get; set; }
        public int? DocumentType { get; set; }
        public int? InternalInvoiceOption { get; set; }
        public string RelatedPartyIdentifier { get; set; }
        public string RegistrationCode { get; set; }
        public string VatRegistrationCode { get; set; }
        /// <summary>
        /// The twenty-four fields from here to TotalCalculatedVat form eight groups of description,
        /// base amount and calculated VAT, split by real estate or not, charge or no charge, and
        /// the 10 or 20 suffix.
        /// </summary>
        public string NoRealEstateDescription10 { get; set; }
        public decimal? NoRealEstateBaseAmount10 { get; set; }
        public decimal? NoRealEstateCalculatedVat10 { get; set; }
        public string NoRealEstateDescription20 { get; set; }
        public decimal? NoRealEstateBaseAmount20 { get; set; }
        public decimal? NoRealEstateCalculatedVat20 { get; set; }
        public string NoChargeNoRealEstateDescription10 { get; set; }
        public decimal? NoChargeNoRealEstateBaseAmount10 { get; set; }
        public decimal? NoChargeNoRealEstateCalculatedVat10 { get; set; }
        public string NoChargeNoRealEstateDescription20 { get; set; }
        public decimal? NoChargeNoRealEstateBaseAmount20 { get; set; }
        public decimal? NoChargeNoRealEstateCalculatedVat20 { get; set; }
        public string RealEstateDescription10 { get; set; }
        public decimal? RealEstateBaseAmount10 { get; set; }
        public decimal? RealEstateCalculatedVat10 { get; set; }
        public string RealEstateDescription20 { get; set; }
        public decimal? RealEstateBaseAmount20 { get; set; }
        public decimal? RealEstateCalculatedVat20 { get; set; }
        public string NoChargeRealEstateDescription10 { get; set; }
        public decimal? NoChargeRealEstateBaseAmount10 { get; set; }
        public decimal? NoChargeRealEstateCalculatedVat10 { get; set; }
        public string NoChargeRealEstateDescription20 { get; set; }
        public decimal? NoChargeRealEstateBaseAmount20 { get; set; }
        public decimal? NoChargeRealEstateCalculatedVat20 { get; set; }
        /// <summary>
        /// Stored independently; nothing here sums the group VAT amounts into it.
        /// </summary>
        public decimal? TotalCalculatedVat { get; set; }
        public int? RelatedInvoiceOption { get; set; }
        /// <summary>
        /// An array left null by default, unlike relatedVatRecords below.
        /// </summary>
        public string[] RelatedVatRecordOutOfSystem { get; set; }
        public int? RelatedInternalInvoiceOption { get; set; }
        public string InternalInvoiceNumber { get; set; }
        public string BasisForPrepayment { get; set; }
        /// <summary>
        /// Starts as an empty list, so items can be added without first assigning it.
        /// </summary>
        public List<RelatedVatRecords> relatedVatRecords { get; set; } = new List<RelatedVatRecords>();

        /// <summary>
        /// Its int IDs are not nullable and read 0 when unset.
        /// </summary>
        public class RelatedVatRecords
        {
            public int RelatedIndividualVatRecordId { get; set; }
            public int IndividualVatRecordId { get; set; }
            public string DocumentNumber { get; set; }
            public string InternalInvoiceNumber { get; set; }
        }
    }
}
