PIB; 101010101
{
  "Year": 2026,
  "VatPeriod": 12,
  "DocumentNumber": "PEP-2026-001",
  "DocumentType": 1,
  "DocumentDirection": 1,
  "RelatedPartyIdentifier": "202020202",
  "NoRealEstateDescription20": "Promet dobara",
  "NoRealEstateBaseAmount20": 1000.00,
  "NoRealEstateCalculatedVat20": 200.00,
  "TotalCalculatedVat": 200.00
}
