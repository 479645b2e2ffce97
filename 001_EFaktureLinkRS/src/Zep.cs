/*
 * Holds one record of decimal amounts for a year, a calculation number and a period, plus four
 * nested groups of twelve decimal amounts each. The four nested groups are separate classes with
 * identical property sets and no shared base type or interface here, so moving values between them
 * means copying each property by name. The constructor creates all four groups and zeroes their
 * members, so a new instance can be filled field by field without null checks. Nothing is computed
 * or validated in this code; every value is whatever a caller assigns.
 */
using System;

namespace EFaktureLinkRS
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal; its public nested classes are
    /// therefore usable only inside this assembly.
    /// </summary>
    class Zep
    {
        /// <summary>
        /// Year and VatPeriod are plain ints with no range checks and read as zero until set.
        /// </summary>
        public int Year { get; set; }
        /// <summary>
        /// CalculationNumber is the only reference-typed scalar, so it stays null until assigned,
        /// while every int and decimal property starts at zero.
        /// </summary>
        public string CalculationNumber { get; set; }
        public int VatPeriod { get; set; }
        /// <summary>
        /// Prepayment amounts for the 20 and 10 suffixes carry three values (amount, base,
        /// calculated VAT), while the other groups carry only base and calculated VAT; no relation
        /// between them is enforced here.
        /// </summary>
        public Decimal PrepaymentAmount20 { get; set; }
        public Decimal PrepaymentBaseAmount20 { get; set; }
        public Decimal PrepaymentCalculatedVat20 { get; set; }
        public Decimal PrepaymentAmount10 { get; set; }
        public Decimal PrepaymentBaseAmount10 { get; set; }
        public Decimal PrepaymentCalculatedVat10 { get; set; }
        public Decimal BaseAmount20 { get; set; }
        public Decimal CalculatedVat20 { get; set; }
        public Decimal BaseAmount10 { get; set; }
        public Decimal CalculatedVat10 { get; set; }
        /// <summary>
        /// NoCharge values sit beside the regular base and VAT pairs; nothing here adds them to or
        /// subtracts them from the regular totals.
        /// </summary>
        public Decimal NoChargeBaseAmount20 { get; set; }
        public Decimal NoChargeCalculatedVat20 { get; set; }
        public Decimal NoChargeBaseAmount10 { get; set; }
        public Decimal NoChargeCalculatedVat10 { get; set; }
        /// <summary>
        /// Tourist services, including their prepayment pair, exist only with the 20 suffix; there
        /// is no 10 counterpart to fill.
        /// </summary>
        public Decimal TouristServicesBaseAmount20 { get; set; }
        public Decimal TouristServicesCalculatedVat20 { get; set; }
        public Decimal PrepaymentTouristServicesBaseAmount20 { get; set; }
        public Decimal PrepaymentTouristServicesCalculatedVat20 { get; set; }
        /// <summary>
        /// Art, antiques and collectible goods have both 20 and 10 pairs, each mirrored by a
        /// prepayment pair below.
        /// </summary>
        public Decimal ArtAntiquesCollectibleGoodsBaseAmount20 { get; set; }
        public Decimal ArtAntiquesCollectibleGoodsCalculatedVat20 { get; set; }
        public Decimal ArtAntiquesCollectibleGoodsBaseAmount10 { get; set; }
        public Decimal ArtAntiquesCollectibleGoodsCalculatedVat10 { get; set; }
        public Decimal PrepaymentArtAntiquesCollectibleGoodsBaseAmount20 { get; set; }
        public Decimal PrepaymentArtAntiquesCollectibleGoodsCalculatedVat20 { get; set; }
        public Decimal PrepaymentArtAntiquesCollectibleGoodsBaseAmount10 { get; set; }
        public Decimal PrepaymentArtAntiquesCollectibleGoodsCalculatedVat10 { get; set; }
        /// <summary>
        /// Each group property shares its name with its type apart from the first letter's case.
        /// The public setter lets a caller replace or null the instance the constructor built.
        /// </summary>
        public SupplierTaxDebtorTurnover supplierTaxDebtorTurnover { get; set; }
        public ReceiverTaxDebtorTurnover receiverTaxDebtorTurnover { get; set; }
        public StornoSupplierTaxDebtorTurnover stornoSupplierTaxDebtorTurnover { get; set; }
        public StornoReceiverTaxDebtorTurnover stornoReceiverTaxDebtorTurnover { get; set; }
        /// <summary>
        /// Only the four nested groups are set up here; the top-level decimals keep their default
        /// of zero and CalculationNumber stays null.
        /// </summary>
        public Zep()
        {
            // Each group is created and then zeroed before the next group is started.
            supplierTaxDebtorTurnover = new SupplierTaxDebtorTurnover();

            // All twelve properties are listed, though not in declaration order. A property added
            // to the nested class but left out of this list still starts at zero, because that is
            // the default for a decimal auto-property.
            supplierTaxDebtorTurnover.IncreaseBaseAmount10 = decimal.Zero;
            supplierTaxDebtorTurnover.IncreaseBaseAmount20 = decimal.Zero;
            supplierTaxDebtorTurnover.IncreaseVat20 = decimal.Zero;
            supplierTaxDebtorTurnover.IncreaseVat10 = decimal.Zero;
            supplierTaxDebtorTurnover.ReductionVat10 = decimal.Zero;
            supplierTaxDebtorTurnover.ReductionVat20 = decimal.Zero;
            supplierTaxDebtorTurnover.ReductionBaseAmount10 = decimal.Zero;
            supplierTaxDebtorTurnover.ReductionBaseAmount20 = decimal.Zero;
            supplierTaxDebtorTurnover.PrepaymentReductionBaseAmount10 = decimal.Zero;
            supplierTaxDebtorTurnover.PrepaymentReductionBaseAmount20 = decimal.Zero;
            supplierTaxDebtorTurnover.PrepaymentReductionVat10 = decimal.Zero;
            supplierTaxDebtorTurnover.PrepaymentReductionVat20 = decimal.Zero;

            // The receiver group is built the same way, with the same twelve assignments as the
            // supplier group.
            receiverTaxDebtorTurnover = new ReceiverTaxDebtorTurnover();
            receiverTaxDebtorTurnover.IncreaseBaseAmount10 = decimal.Zero;
            receiverTaxDebtorTurnover.IncreaseBaseAmount20 = decimal.Zero;
            receiverTaxDebtorTurnover.IncreaseVat20 = decimal.Zero;
            receiverTaxDebtorTurnover.IncreaseVat10 = decimal.Zero;
            receiverTaxDebtorTurnover.ReductionVat10 = decimal.Zero;
            receiverTaxDebtorTurnover.ReductionVat20 = decimal.Zero;
            receiverTaxDebtorTurnover.ReductionBaseAmount10 = decimal.Zero;
            receiverTaxDebtorTurnover.ReductionBaseAmount20 = decimal.Zero;
            receiverTaxDebtorTurnover.PrepaymentReductionBaseAmount10 = decimal.Zero;
            receiverTaxDebtorTurnover.PrepaymentReductionBaseAmount20 = decimal.Zero;
            receiverTaxDebtorTurnover.PrepaymentReductionVat10 = decimal.Zero;
            receiverTaxDebtorTurnover.PrepaymentReductionVat20 = decimal.Zero;

            // The storno groups have the same property names, but they are distinct types, so
            // their values must be set separately from the non-storno groups.
            stornoSupplierTaxDebtorTurnover = new StornoSupplierTaxDebtorTurnover();
            stornoSupplierTaxDebtorTurnover.IncreaseBaseAmount10 = decimal.Zero;
            stornoSupplierTaxDebtorTurnover.IncreaseBaseAmount20 = decimal.Zero;
            stornoSupplierTaxDebtorTurnover.IncreaseVat20 = decimal.Zero;
            stornoSupplierTaxDebtorTurnover.IncreaseVat10 = decimal.Zero;
            stornoSupplierTaxDebtorTurnover.ReductionVat10 = decimal.Zero;
            stornoSupplierTaxDebtorTurnover.ReductionVat20 = decimal.Zero;
            stornoSupplierTaxDebtorTurnover.ReductionBaseAmount10 = decimal.Zero;
            stornoSupplierTaxDebtorTurnover.ReductionBaseAmount20 = decimal.Zero;
            stornoSupplierTaxDebtorTurnover.PrepaymentReductionBaseAmount10 = decimal.Zero;
            stornoSupplierTaxDebtorTurnover.PrepaymentReductionBaseAmount20 = decimal.Zero;
            stornoSupplierTaxDebtorTurnover.PrepaymentReductionVat10 = decimal.Zero;
            stornoSupplierTaxDebtorTurnover.PrepaymentReductionVat20 = decimal.Zero;

            // This is the last group; after it, all four group properties are non-null and all
            // forty-eight nested amounts read zero.
            stornoReceiverTaxDebtorTurnover = new StornoReceiverTaxDebtorTurnover();
            stornoReceiverTaxDebtorTurnover.IncreaseBaseAmount10 = decimal.Zero;
            stornoReceiverTaxDebtorTurnover.IncreaseBaseAmount20 = decimal.Zero;
            stornoReceiverTaxDebtorTurnover.IncreaseVat20 = decimal.Zero;
            stornoReceiverTaxDebtorTurnover.IncreaseVat10 = decimal.Zero;
            stornoReceiverTaxDebtorTurnover.ReductionVat10 = decimal.Zero;
            stornoReceiverTaxDebtorTurnover.ReductionVat20 = decimal.Zero;
            stornoReceiverTaxDebtorTurnover.ReductionBaseAmount10 = decimal.Zero;
            stornoReceiverTaxDebtorTurnover.ReductionBaseAmount20 = decimal.Zero;
            stornoReceiverTaxDebtorTurnover.PrepaymentReductionBaseAmount10 = decimal.Zero;
            stornoReceiverTaxDebtorTurnover.PrepaymentReductionBaseAmount20 = decimal.Zero;
            stornoReceiverTaxDebtorTurnover.PrepaymentReductionVat10 = decimal.Zero;
            stornoReceiverTaxDebtorTurnover.PrepaymentReductionVat20 = decimal.Zero;

        }

        /// <summary>
        /// The twelve amounts fall into three families (increase, reduction and prepayment
        /// reduction), each with a base and a VAT value for the 20 and 10 suffixes.
        /// </summary>
        public class SupplierTaxDebtorTurnover
        {
            public Decimal IncreaseBaseAmount20 { get; set; }
            public Decimal IncreaseVat20 { get; set; }
            public Decimal IncreaseBaseAmount10 { get; set; }
            public Decimal IncreaseVat10 { get; set; }
            public Decimal ReductionBaseAmount20 { get; set; }
            public Decimal ReductionVat20 { get; set; }
            public Decimal ReductionBaseAmount10 { get; set; }
            public Decimal ReductionVat10 { get; set; }
            /// <summary>
            /// Prepayments appear only on the reduction side; there is no prepayment increase
            /// property in any of the four groups.
            /// </summary>
            public Decimal PrepaymentReductionBaseAmount20 { get; set; }
            public Decimal PrepaymentReductionVat20 { get; set; }
            public Decimal PrepaymentReductionBaseAmount10 { get; set; }
            public Decimal PrepaymentReductionVat10 { get; set; }
        }

        /// <summary>
        /// This class has the same twelve members as SupplierTaxDebtorTurnover but is a separate
        /// type, so an instance of one cannot be assigned to the other's property.
        /// </summary>
        public class ReceiverTaxDebtorTurnover
        {
            public Decimal IncreaseBaseAmount20 { get; set; }
            public Decimal IncreaseVat20 { get; set; }
            public Decimal IncreaseBaseAmount10 { get; set; }
            public Decimal IncreaseVat10 { get; set; }
            public Decimal ReductionBaseAmount20 { get; set; }
            public Decimal ReductionVat20 { get; set; }
            public Decimal ReductionBaseAmount10 { get; set; }
            public Decimal ReductionVat10 { get; set; }
            public Decimal PrepaymentReductionBaseAmount20 { get; set; }
            public Decimal PrepaymentReductionVat20 { get; set; }
            public Decimal PrepaymentReductionBaseAmount10 { get; set; }
            public Decimal PrepaymentReductionVat10 { get; set; }
        }

        /// <summary>
        /// This class has the same twelve members as the supplier group; the storno distinction
        /// exists only in the type and property names, not in its shape.
        /// </summary>
        public class StornoSupplierTaxDebtorTurnover
        {
            public Decimal IncreaseBaseAmount20 { get; set; }
            public Decimal IncreaseVat20 { get; set; }
            public Decimal IncreaseBaseAmount10 { get; set; }
            public Decimal IncreaseVat10 { get; set; }
            public Decimal ReductionBaseAmount20 { get; set; }
            public Decimal ReductionVat20 { get; set; }
            public Decimal ReductionBaseAmount10 { get; set; }
            public Decimal ReductionVat10 { get; set; }
            public Decimal PrepaymentReductionBaseAmount20 { get; set; }
            public Decimal PrepaymentReductionVat20 { get; set; }
            public Decimal PrepaymentReductionBaseAmount10 { get; set; }
            public Decimal PrepaymentReductionVat10 { get; set; }
        }

        /// <summary>
        /// This class is the fourth copy of the twelve-amount shape, and a member added to one of
        /// the four classes has to be added to the others by hand to keep them aligned.
        /// </summary>
        public class StornoReceiverTaxDebtorTurnover
        {
            public Decimal IncreaseBaseAmount20 { get; set; }
            public Decimal IncreaseVat20 { get; set; }
            public Decimal IncreaseBaseAmount10 { get; set; }
            public Decimal IncreaseVat10 { get; set; }
            public Decimal ReductionBaseAmount20 { get; set; }
            public Decimal ReductionVat20 { get; set; }
            public Decimal ReductionBaseAmount10 { get; set; }
            public Decimal ReductionVat10 { get; set; }
            public Decimal PrepaymentReductionBaseAmount20 { get; set; }
            public Decimal PrepaymentReductionVat20 { get; set; }
            public Decimal PrepaymentReductionBaseAmount10 { get; set; }
            public Decimal PrepaymentReductionVat10 { get; set; }
        }
    }
}
