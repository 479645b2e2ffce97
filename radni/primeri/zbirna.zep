PIB; 101010101
{
  "Year": 2026,
  "VatPeriod": 12,
  "BaseAmount20": 5000.00,
  "CalculatedVat20": 1000.00,
  "BaseAmount10": 1000.00,
  "CalculatedVat10": 100.00
}
