/*
 * Turns a despatch advice XML file into a UBL receipt advice, saves it as an XML file and uploads
 * it. BuildReceivingAdviceFromDespatchAdvice loads the file and unwraps an optional
 * DocumentEnvelope. It then copies IDs, dates, parties, transport data and lines through XPath
 * queries, all of which use the prefix map from CreateNamespaceManager. ExtractPartyFromXml throws
 * when a required party element is missing, which aborts the whole build. SaveReceivingAdvice
 * serializes the result into a folder for the given PIB. BuildAndSend calls it first, reads the
 * saved file back and posts it, turning any error into a synthetic 500 response rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using EFaktureLinkRS;
using UblSharp;
using UblSharp.CommonAggregateComponents;
using UblSharp.CommonExtensionComponents;
using UblSharp.UnqualifiedDataTypes;
using UblSharp.CoreComponentTypes;

namespace EFaktureLinkRS
{
    /// <summary>
    /// Holds no fields, so calls share no state. The public methods and the party extractor log
    /// progress and errors through Log.Upis_u_log, each with its own prefix string.
    /// </summary>
    internal static class ReceivingAdviceBuilder
    {
        /// <summary>
        /// Kreira prijemnicu (ReceiptAdvice) na osnovu poslate otpremnice (DespatchAdvice)
        /// </summary>
        public static ReceiptAdviceType BuildReceivingAdviceFromDespatchAdvice(
            string despatchAdviceXmlPath,
            string senderPib,
            string receiverPib,
            string receivingDate = null,
            string receivingTime = null)
        {
            // Every failure inside the build is logged with its message and then rethrown
            // unchanged, so callers see the original exception type. This includes the exceptions
            // thrown on purpose for a missing ShipmentStage, CarrierParty or required party
            // element, and the method returns no partial result.
            try
            {
                // Čitaj validovani DespatchAdvice XML da dobijemo originalne podatke
                // OBAVEZNO čitaj kao UTF-8!
                string validatedXml = "";
                // With detectEncoding set to true, the reader picks the encoding from a byte order
                // mark if the file has one and otherwise decodes as UTF-8.
                using (StreamReader reader = new StreamReader(despatchAdviceXmlPath, true)) // true = detect encoding
                {
                    validatedXml = reader.ReadToEnd();
                }
                
                // Ukloni BOM ako postoji
                if (validatedXml.StartsWith("\uFEFF", StringComparison.Ordinal))
                {
                    // A leading U+FEFF character that survived decoding is cut off, so the string
                    // handed to LoadXml starts directly with the XML markup.
                    validatedXml = validatedXml.Substring(1);
                    Log.Upis_u_log("BOM (Byte Order Mark) uklonjen iz XML-a", "PRIJEMNICA: ");
                }
                
                XmlDocument validatedDoc = new XmlDocument();
                validatedDoc.LoadXml(validatedXml);

                Log.Upis_u_log($"Učitavanje DespatchAdvice-a iz: {despatchAdviceXmlPath}", "PRIJEMNICA: ");

                // Create namespace manager - PRVO DODAJ namespace mapping!
                XmlNamespaceManager nsManager = CreateNamespaceManager(validatedDoc);
                // The shared helper does not bind "env", so it is added here only for the envelope
                // lookup. The managers created later for the extracted document lack it, which
                // works because no later query uses the env prefix.
                nsManager.AddNamespace("env", "urn:eFaktura:MinFinrs:envelop:schema");
                
                // Provjeri da li je XML u DocumentEnvelope omotaču
                XmlNode envelopeNode = validatedDoc.SelectSingleNode("//env:DocumentEnvelope", nsManager);
                // When the file is an envelope, only the inner DespatchAdvice is moved into its
                // own document, so the "//" queries below see just the advice. If the advice is
                // not found inside DocumentBody, processing continues on the whole envelope. The
                // parent:: based ID and date lookups below still locate the advice's own elements
                // in that case.
                if (envelopeNode != null)
                {
                    Log.Upis_u_log("Detektovan DocumentEnvelope omotač - ekstrakcija DespatchAdvice...", "PRIJEMNICA: ");
                    
                    // Pronađi DespatchAdvice unutar DocumentBody (sa ili bez prefiksa ns:)
                    XmlNode despatchAdviceNode = validatedDoc.SelectSingleNode(
                        "//env:DocumentBody/DespatchAdvice | //env:DocumentBody/ns:DespatchAdvice", nsManager);
                    
                    // The union XPath matches a DespatchAdvice that has no namespace as well as
                    // one in the DespatchAdvice-2 namespace bound to "ns". XPath 1.0 has no
                    // default namespace, so an unprefixed name only ever matches elements without
                    // a namespace.
                    if (despatchAdviceNode != null)
                    {
                        // Kreiraj novi dokument samo za DespatchAdvice
                        XmlDocument despatchAdviceDoc = new XmlDocument();
                        // ImportNode with deep=true copies the whole subtree into the new
                        // document. This is needed because a node owned by one XmlDocument cannot
                        // be appended to another. AppendChild then makes the copy the root
                        // element.
                        XmlNode importedDespatchAdviceNode = despatchAdviceDoc.ImportNode(despatchAdviceNode, true);
                        despatchAdviceDoc.AppendChild(importedDespatchAdviceNode);
                        
                        // Ažuriraj reference na rad sa ekstraktovanim dokumentom
                        validatedDoc = despatchAdviceDoc;
                        // A namespace manager is tied to one document's name table, so a new one
                        // is built for the extracted document.
                        nsManager = CreateNamespaceManager(validatedDoc); // Ponovo kreiraj za novi dokument
                        
                        Log.Upis_u_log("DespatchAdvice uspešno ekstraktovan iz Envelope-a", "PRIJEMNICA: ");
                    }
                    else
                    {
                        Log.Upis_u_log("UPOZORENJE: DocumentEnvelope pronađen ali DespatchAdvice nije u DocumentBody!", "PRIJEMNICA: ");
                    }
                }

                // Kreiraj ReceiptAdvice objekat
                ReceiptAdviceType receiptAdvice = new ReceiptAdviceType
                {
                    // Osnovni elementi
                    CustomizationID = "urn:fdc:mfin.gov.rs:logistics:trns:receipt_advice:1:2025.12",
                    ProfileID = "urn:fdc:peppol.eu:logistics:bis:despatch_advice_only:1",
                    
                    // ID prijemnice = ID otpremnice (sa OTP -> PRI zamenom) ili random 8-char GUID
                    // Nomenklatura: otpremnica-123 → prijemnica-123
                };

                // Pronađi ID otpremnice - vraća se kao string
                string originalDespatchId = ExtractElementText(validatedDoc, "//cbc:ID[parent::DespatchAdvice or parent::ns:DespatchAdvice]");
                
                // The parent:: predicate restricts the match to the ID directly under
                // DespatchAdvice. Line IDs, party IDs and reference IDs deeper in the tree are
                // therefore never taken as the document ID.
                string receiptAdviceID;
                if (!string.IsNullOrWhiteSpace(originalDespatchId))
                {
                    // Zamena prefiksa: "otpremnica" -> "prijemnica", "otp-" -> "PRI-", "otp_" -> "PRI_", "otp/" -> "PRI/"
                    string lowerOriginal = originalDespatchId.ToLower();
                    // The prefix test is case-insensitive through lowerOriginal, but the kept
                    // suffix comes from the original string. Substring(11) and Substring(4) skip
                    // exactly the lengths of "otpremnica-" and "otp-". Examples: "Otpremnica-123"
                    // becomes "prijemnica-123", "OTP/45" becomes "PRI/45", and "D17" falls through
                    // to "PRI-D17".
                    if (lowerOriginal.StartsWith("otpremnica-"))
                        receiptAdviceID = "prijemnica-" + originalDespatchId.Substring(11);
                    else if (lowerOriginal.StartsWith("otpremnica_"))
                        receiptAdviceID = "prijemnica_" + originalDespatchId.Substring(11);
                    else if (lowerOriginal.StartsWith("otpremnica/"))
                        receiptAdviceID = "prijemnica/" + originalDespatchId.Substring(11);
                    else if (lowerOriginal.StartsWith("otp-"))
                        receiptAdviceID = "PRI-" + originalDespatchId.Substring(4);
                    else if (lowerOriginal.StartsWith("otp_"))
                        receiptAdviceID = "PRI_" + originalDespatchId.Substring(4);
                    else if (lowerOriginal.StartsWith("otp/"))
                        receiptAdviceID = "PRI/" + originalDespatchId.Substring(4);
                    else
                        receiptAdviceID = "PRI-" + originalDespatchId; // Fallback
                    
                    Log.Upis_u_log($"DespatchAdvice ID: '{originalDespatchId}' → ReceiptAdvice ID: '{receiptAdviceID}'", "PRIJEMNICA: ");
                }
                else
                {
                    // When the despatch ID is null, empty or blank, the first 8 characters of a
                    // new GUID string are used, for example "PRI-3f2a9c1e". Because these differ
                    // on each call, building twice from the same file gives two different IDs and
                    // two different archive file names.
                    string randomId = Guid.NewGuid().ToString().Substring(0, 8);
                    receiptAdviceID = $"PRI-{randomId}"; // Dodaj prefiks za jasnoću
                    Log.Upis_u_log($"DespatchAdvice ID prazan - generiše se random ID: {receiptAdviceID}", "PRIJEMNICA: ");
                }

                // ID - IdentifierType? mora konverzija iz string
                receiptAdvice.ID = new IdentifierType { Value = receiptAdviceID };
                
                // Datum i vreme prijema - podrazumevano trenutno UTC vreme
                DateTime sada = DateTime.UtcNow;
                // When receivingDate or receivingTime is null, the UTC value read once into sada
                // is used. A string passed by the caller is used as given, with no format check.
                receiptAdvice.IssueDate = receivingDate ?? sada.ToString("yyyy-MM-dd");
                // Date and time come from one UtcNow read, which Shipment.Delivery below uses too
                receiptAdvice.IssueTime = receivingTime ?? sada.ToString("HH:mm:ss");
                receiptAdvice.ReceiptAdviceTypeCode = new CodeType { Value = "Ext" };

                Log.Upis_u_log($"Kreirani ID prijemnice: {receiptAdvice.ID}", "PRIJEMNICA: ");

                // Datum originalne otpremnice iz XML-a
                string originalIssueDate = ExtractElementText(validatedDoc, "//cbc:IssueDate[parent::DespatchAdvice or parent::ns:DespatchAdvice]");
                
                // originalIssueDate is null when the advice has no IssueDate directly under its
                // root. The DespatchDocumentReference below then carries a null date rather than
                // failing.
                Log.Upis_u_log($"Originalna otpremnica ID: {originalDespatchId}, datum: {originalIssueDate}", "PRIJEMNICA: ");
                
                // OrderReference - referenca na narudžbenicu (ako postoji)
                string orderRefId = ExtractElementText(validatedDoc, "//cac:OrderReference/cbc:ID | //ns:OrderReference/ns:ID");
                // An order reference is added only when a non-blank order ID is found. The union
                // XPath returns the first match in document order, so with several OrderReference
                // elements only the first is carried over.
                if (!string.IsNullOrWhiteSpace(orderRefId))
                {
                    receiptAdvice.OrderReference = new List<OrderReferenceType>
                    {
                        new OrderReferenceType
                        {
                            ID = new IdentifierType { Value = orderRefId }
                        }
                    };
                }
                
                // DespatchDocumentReference = referenca na ORIGINALNU otpremnicu
                // IssuerParty = PIB pošiljaoca otpremnice - postaviti receiverPib, NE senderPib!
                receiptAdvice.DespatchDocumentReference = new List<DocumentReferenceType>
                {
                    new DocumentReferenceType
                    {
                        // The ID and IssueDate come from the despatch advice and may be null. The
                        // issuer's endpoint is taken from the receiverPib argument rather than
                        // from the XML, always with scheme "9948".
                        ID = new IdentifierType { Value = originalDespatchId },
                        IssueDate = originalIssueDate,
                        IssuerParty = new PartyType
                        {
                            // OBRNUTO: receiverPib je reference na originalnu otpremnicu (ko je POŠALJIO otpremnicu)
                            EndpointID = new IdentifierType { schemeID = "9948", Value = receiverPib }
                        }
                    }
                };
                
                Log.Upis_u_log($"DespatchDocumentReference: ID={originalDespatchId}, IssuerParty PIB={receiverPib} (originalni pošiljalac)", "PRIJEMNICA: ");

                // Shipment - ukupna pošiljka
                receiptAdvice.Shipment = new ShipmentType
                {
                    ID = new IdentifierType { Value = originalDespatchId ?? "SHIP-001" },
                    Delivery = new DeliveryType
                    {
                        ActualDeliveryDate = receivingDate ?? sada.ToString("yyyy-MM-dd"),
                        ActualDeliveryTime = receivingTime ?? sada.ToString("HH:mm:ss")
                    },
                    ShipmentStage = new List<ShipmentStageType>
                    {
                        new ShipmentStageType
                        {
                            // This single stage is the one at index 0 that the CarrierParty and
                            // TransportMeans steps below fill in. The shipment ID fallback
                            // "SHIP-001" above applies only when the despatch ID is null; a blank
                            // ID is kept as it is.
                            ID = new IdentifierType { Value = "1" },
                            TransportModeCode = new CodeType { Value = "1" }
                            // *** CarrierParty će biti kopiran direktno iz DespatchAdvice - VALIDIRANI MODEL! ***
                        }
                    }
                };

                // KRITIČNO: Preuzmi ShipmentStage elemente SAMO iz DespatchAdvice - VALIDIRANI MODEL!
                // Koristi originalne elemente bez modifikacije jer su već validirani
                var originalShipmentStage = validatedDoc.SelectSingleNode("//cac:Shipment/cac:ShipmentStage | //ns:Shipment/ns:ShipmentStage", nsManager);
                // Only the first ShipmentStage in document order is read. A despatch advice
                // without any ShipmentStage makes the build throw.
                if (originalShipmentStage != null)
                {
                    Log.Upis_u_log("Pronađen ShipmentStage u DespatchAdvice", "PRIJEMNICA: ");
                    
                    // Ekstraktuj podatke iz validiranog ShipmentStage elementa
                    // MasterPerson može postojati umesto CarrierParty kod lične dostave/preuzimanja
                    var carrierPartyNode = originalShipmentStage.SelectSingleNode("cac:CarrierParty | ns:CarrierParty", nsManager);
                    // CarrierParty goes through ExtractPartyFromXml. That call throws unless the
                    // party has an EndpointID, a PostalAddress, a PartyTaxScheme with a CompanyID
                    // and a PartyLegalEntity with a CompanyID.
                    if (carrierPartyNode != null)
                    {
                        Log.Upis_u_log("Pronađen CarrierParty element u ShipmentStage - ekstrakcija podataka...", "PRIJEMNICA: ");
                        var carrierParty = ExtractPartyFromXml(carrierPartyNode);
                        
                        // Index 0 always exists here, because the Shipment built above holds
                        // exactly one ShipmentStage.
                        receiptAdvice.Shipment.ShipmentStage[0].CarrierParty = new List<PartyType> { carrierParty };
                        
                        Log.Upis_u_log($"CarrierParty ekstraktovan: PIB={carrierParty.EndpointID?.Value}", "PRIJEMNICA: ");
                    }
                    else
                    {
                        Log.Upis_u_log("UPOZORENJE: CarrierParty nije pronađen u ShipmentStage - možda je MasterPerson umesto CarrierParty", "PRIJEMNICA: ");
                        
                        // Proveri da li postoji MasterPerson umesto CarrierParty
                        var masterPersonNode = originalShipmentStage.SelectSingleNode("cac:MasterPerson | ns:MasterPerson", nsManager);
                        if (masterPersonNode != null)
                        {
                            Log.Upis_u_log("Pronađen MasterPerson - ova otpremnica koristi ličnu dostavu/preuzimanje, CarrierParty nije obavezan", "PRIJEMNICA: ");
                            // A MasterPerson does not stand in for a carrier: the build still
                            // fails. The message tells the user to supply the delivery customer's
                            // data as the CarrierParty instead.
                            throw new Exception("Za prijemnicu je obavezan CarrierParty čak i kod lične dostave. Koristite DeliveryCustomer podatke kao CarrierParty.");
                        }
                        else
                        {
                            Log.Upis_u_log("GREŠKA: Ni CarrierParty ni MasterPerson nisu pronađeni u validiranoj DespatchAdvice!", "PRIJEMNICA: ");
                            throw new Exception("CarrierParty ili MasterPerson mora postojati u validiranoj DespatchAdvice");
                        }
                    }
                    
                    // TransportMeans iz originalnog ShipmentStage
                    var transportMeansNode = originalShipmentStage.SelectSingleNode("cac:TransportMeans | ns:TransportMeans", nsManager);
                    // TransportMeans is optional. Only a non-blank license plate is copied; no
                    // other child of TransportMeans is carried over.
                    if (transportMeansNode != null)
                    {
                        string licensePlate = transportMeansNode.SelectSingleNode("cac:RoadTransport/cbc:LicensePlateID | ns:RoadTransport/ns:LicensePlateID", nsManager)?.InnerText?.Trim();
                        if (!string.IsNullOrWhiteSpace(licensePlate))
                        {
                            receiptAdvice.Shipment.ShipmentStage[0].TransportMeans = new TransportMeansType
                            {
                                RoadTransport = new RoadTransportType
                                {
                                    LicensePlateID = new IdentifierType { Value = licensePlate }
                                }
                            };
                            Log.Upis_u_log($"TransportMeans ekstraktovan: {licensePlate}", "PRIJEMNICA: ");
                        }
                    }
                }
                else
                {
                    Log.Upis_u_log("GREŠKA: ShipmentStage nije pronađen u validiranoj DespatchAdvice!", "PRIJEMNICA: ");
                    throw new Exception("ShipmentStage mora postojati u validiranoj DespatchAdvice");
                }

                // DespatchSupplierParty - dobavljač koji je slao otpremnicu (snabdevač)
                // *** VALIDIRANI MODEL: NE modifikujemo XML strukturu već samo ekstraktujemo podatke ***
                nsManager = CreateNamespaceManager(validatedDoc);
                // The first DespatchSupplierParty in document order is used. If none exists, the
                // field stays unset without an error. If it exists but is incomplete,
                // ExtractPartyFromXml throws and the whole build fails.
                XmlNode despatchSupplierNode = validatedDoc.SelectSingleNode("//cac:DespatchSupplierParty | //ns:DespatchSupplierParty", nsManager);
                if (despatchSupplierNode != null)
                {
                    var supplierParty = ExtractPartyFromXml(despatchSupplierNode);
                    receiptAdvice.DespatchSupplierParty = new SupplierPartyType
                    {
                        Party = supplierParty
                    };
                }
                
                // DeliveryCustomerParty - primalac robe
                // *** VALIDIRANI MODEL: NE modifikujemo XML strukturu već samo ekstraktujemo podatke ***
                XmlNode deliveryCustomerNode = validatedDoc.SelectSingleNode("//cac:DeliveryCustomerParty | //ns:DeliveryCustomerParty", nsManager);
                // The same rules as for the supplier apply. A missing DeliveryCustomerParty leaves
                // the field unset, while an incomplete one aborts the build.
                if (deliveryCustomerNode != null)
                {
                    var customerParty = ExtractPartyFromXml(deliveryCustomerNode);
                    receiptAdvice.DeliveryCustomerParty = new CustomerPartyType
                    {
                        Party = customerParty
                    };
                }

                // ReceiptLine stavke - idu u istoj prijemnici kao DespatchLine
                receiptAdvice.ReceiptLine = new List<ReceiptLineType>();

                // Učitaj originalne DespatchLine elemente - sa namespace manager-om
                XmlNodeList despatchLineNodes = validatedDoc.SelectNodes("//cac:DespatchLine | //ns:DespatchLine", nsManager);
                Log.Upis_u_log($"Pronađeno {despatchLineNodes.Count} stavki za prijemnicu", "PRIJEMNICA: ");
                
                // Each line is handled in its own try block. A bad line, for example one whose
                // quantity text is "n/a" and fails decimal.Parse, is logged and skipped, and the
                // remaining lines are still processed.
                foreach (XmlNode despAtchLineNode in despatchLineNodes)
                {
                    try
                    {
                        string lineId = ExtractElementText(despAtchLineNode, "cbc:ID | ns:ID");
                        // The namespace manager is built from the line's owner document, which is
                        // the same document as validatedDoc.
                        var deliveredQuantityNode = despAtchLineNode.SelectSingleNode("cbc:DeliveredQuantity | ns:DeliveredQuantity", 
                            CreateNamespaceManager(despAtchLineNode.OwnerDocument));
                        string quantity = deliveredQuantityNode?.InnerText?.Trim();
                        string unitCode = deliveredQuantityNode?.Attributes?["unitCode"]?.Value;
                        string itemName = ExtractElementText(despAtchLineNode, "cac:Item/cbc:Name | ns:Item/ns:Name");
                        string itemCode = ExtractElementText(despAtchLineNode, "cac:Item/cac:SellersItemIdentification/cbc:ID | ns:Item/ns:SellersItemIdentification/ns:ID");

                        // A line without an ID, or with a blank one, is dropped without a log
                        // entry.
                        if (!string.IsNullOrWhiteSpace(lineId))
                        {
                            // The quantity text is parsed with the invariant culture, so "12.500"
                            // becomes 12.500. A missing or blank quantity becomes 0. unitCode
                            // falls back to "PCE" only when the attribute is absent.
                            // RejectedQuantity is always 0 in the same unit.
                            var rLine = new ReceiptLineType
                            {
                                ID = new IdentifierType { Value = lineId },
                                ReceivedQuantity = new QuantityType
                                {
                                    Value = !string.IsNullOrWhiteSpace(quantity) ? decimal.Parse(quantity, CultureInfo.InvariantCulture) : 0,
                                    unitCode = unitCode ?? "PCE"
                                },
                                RejectedQuantity = new QuantityType
                                {
                                    Value = 0,
                                    unitCode = unitCode ?? "PCE"
                                }
                            };
                            
                            // Item data - proizvodi koji su otpremljeni
                            if (!string.IsNullOrWhiteSpace(itemName) || !string.IsNullOrWhiteSpace(itemCode))
                            {
                                // An Item is added only when a name or a seller code is present.
                                // "Artikal" and the line-ID fallback replace only null values; an
                                // element that exists but is empty yields "", which is kept.
                                // Example: name "Mleko" with no code gives ID = lineId; no name
                                // with code "A1" gives Name "Artikal" and ID "A1".
                                rLine.Item = new List<ItemType>
                                {
                                    new ItemType
                                    {
                                        Name = new NameType { Value = itemName ?? "Artikal" },
                                        SellersItemIdentification = new ItemIdentificationType
                                        {
                                            ID = new IdentifierType { Value = itemCode ?? lineId }
                                        }
                                    }
                                };
                            }
                            
                            // OrderLineReference - referenca na originalnu liniju otpreme
                            rLine.OrderLineReference = new OrderLineReferenceType
                            {
                                LineID = new IdentifierType { Value = lineId }
                            };

                            // OrderLineReference reuses the despatch line ID, so each receipt line
                            // points back to its despatch line by the same number.
                            receiptAdvice.ReceiptLine.Add(rLine);
                            Log.Upis_u_log($"Dodana stavka: {lineId}, količina: {quantity} {unitCode}", "PRIJEMNICA: ");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failing line is left out, so the returned advice can hold fewer
                        // lines than the despatch advice. The final count log makes the difference
                        // visible.
                        Log.Upis_u_log($"Greška pri parsiranju stavke: {ex.Message}", "PRIJEMNICA: ");
                    }
                }

                // ExtensionContent sa SrbDtExt - preuzmi ako postoji
                XmlNode srbDtExtNode = validatedDoc.SelectSingleNode("//sbt:SrbDtExt | //ns:SrbDtExt", nsManager);
                // Only the first SrbDtExt is copied. The XElement round trip leaves the content as
                // an XmlElement owned by a fresh document, detached from validatedDoc.
                if (srbDtExtNode != null)
                {
                    receiptAdvice.UBLExtensions = new List<UBLExtensionType>
                    {
                        new UBLExtensionType
                        {
                            ExtensionContent = ConvertXElementToXmlElement(ConvertXmlNodeToXElement(srbDtExtNode))
                        }
                    };
                    Log.Upis_u_log("SrbDtExt je preuzet iz originalne otpremnice", "PRIJEMNICA: ");
                }

                // XML Namespaces
                receiptAdvice.Xmlns = new XmlSerializerNamespaces(new[]
                {
                    new XmlQualifiedName("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2"),
                    new XmlQualifiedName("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"),
                    new XmlQualifiedName("cec", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2"),
                    new XmlQualifiedName("xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                    new XmlQualifiedName("sbt", "http://mfin.gov.rs/srbdt/srbdtext")
                });

                // UBLVersionID - OBAVEZNO!
                receiptAdvice.UBLVersionID = "2.1";

                // This count shows the lines that survived, after any skipped or failed despatch
                // lines.
                Log.Upis_u_log($"ReceiptAdvice uspešno kreiran sa {receiptAdvice.ReceiptLine.Count} stavki", "PRIJEMNICA: ");
                return receiptAdvice;
            }
            catch (Exception ex)
            {
                Log.Upis_u_log($"Greška pri kreiranju ReceiptAdvice-a: {ex.Message}", "PRIJEMNICA: ");
                throw;
            }
        }

        /// <summary>
        /// Čuva ReceiptAdvice u arhivu
        /// </summary>
        public static string SaveReceivingAdvice(ReceiptAdviceType receiptAdvice, string pib)
        {
            try
            {
                // The path is relative, so it resolves against the process's current working
                // directory. For PIB "101" the file lands in ..\arhiva\izlazni\101\xml\pri, and
                // each level is created if it does not exist.
                string arhivaPath = $@"..\arhiva\izlazni\{pib}";
                if (!Directory.Exists(arhivaPath))
                {
                    Directory.CreateDirectory(arhivaPath);
                }

                arhivaPath = $@"{arhivaPath}\xml";
                if (!Directory.Exists(arhivaPath))
                {
                    Directory.CreateDirectory(arhivaPath);
                }

                arhivaPath = $@"{arhivaPath}\pri";
                if (!Directory.Exists(arhivaPath))
                {
                    Directory.CreateDirectory(arhivaPath);
                }

                // Ime fajla = ID prijemnice sa "/" i "\" zamenjenim sa "-"
                string fileName = receiptAdvice.ID.Value.Replace("/", "-").Replace("\\", "-") + ".xml";
                // Slashes in the ID are replaced so the ID cannot form subfolders: "prijemnica/7"
                // becomes "prijemnica-7.xml". StreamWriter opened with append=false overwrites any
                // existing file of the same name.
                string filePath = Path.Combine(arhivaPath, fileName);

                Log.Upis_u_log($"ReceiptAdvice fajl ime: {fileName}", "PRIJEMNICA: ");

                // Serijalizuj ReceiptAdvice sa UTF-8 bez BOM-a
                using (StreamWriter sw = new StreamWriter(filePath, false, new UTF8Encoding(false)))
                {
                    // The encoding passed to StreamWriter is UTF-8 without a byte order mark, so
                    // the file starts directly with the XML declaration.
                    var serializer = new XmlSerializer(typeof(ReceiptAdviceType));
                    serializer.Serialize(sw, receiptAdvice);
                }

                Log.Upis_u_log($"ReceiptAdvice XML sačuvan na: {filePath}", "PRIJEMNICA: ");
                return filePath;
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown. Inside BuildAndSend it is then caught again
                // and turned into a 500 response.
                Log.Upis_u_log($"Greška pri čuvanju ReceiptAdvice-a: {ex.Message}", "PRIJEMNICA: ");
                throw;
            }
        }

        /// <summary>
        /// Čuva i upload-uje ReceiptAdvice na server
        /// </summary>
        public static HttpResponseMessage BuildAndSend(
            ReceiptAdviceType receiptAdvice,
            string pib,
            string apiKey)
        {
            // Any exception in this block, including the one rethrown by SaveReceivingAdvice,
            // becomes a synthetic InternalServerError response carrying the message. Callers
            // therefore have to check the status code rather than catch exceptions.
            try
            {
                // Čuva XML u arhivu prvo
                string arhivaPath = SaveReceivingAdvice(receiptAdvice, pib);

                // Čitaj XML iz arhivne datoteke
                string xmlContent = File.ReadAllText(arhivaPath, new UTF8Encoding(false));

                Log.Upis_u_log("Slanje ReceiptAdvice-a preko API-ja", "PRIJEMNICA: ");

                // Kreiraj API klijent
                EfakturaApiOtpremnica api = new EfakturaApiOtpremnica(apiKey, pib, (string)receiptAdvice.ID);

                // This uses the same sanitizing as SaveReceivingAdvice, so the uploaded file name
                // matches the archived one.
                string fileName = receiptAdvice.ID.Value.Replace("/", "-").Replace("\\", "-") + ".xml";

                // Pošalji ReceiptAdvice
                HttpResponseMessage response = api.PosaljiApplicationResponseXml(xmlContent, fileName, null, 3);

                // The null check allows for the API call returning no response. In that case the
                // status in the log is empty, and null is returned to the caller.
                if (response != null && response.IsSuccessStatusCode)
                {
                    Log.Upis_u_log($"ReceiptAdvice uspešno poslat: {receiptAdvice.ID}", "PRIJEMNICA: ");
                }
                else
                {
                    Log.Upis_u_log($"ReceiptAdvice slanje nije uspelo. Status: {response?.StatusCode}", "PRIJEMNICA: ");
                }

                return response;
            }
            catch (Exception ex)
            {
                Log.Upis_u_log($"Greška pri slanju ReceiptAdvice-a: {ex.Message}", "PRIJEMNICA: ");
                return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError)
                {
                    Content = new StringContent($"Error: {ex.Message}")
                };
            }
        }

        // ===== HELPER FUNKCIJE =====
        
        private static string ExtractElementText(XmlNode node, string xpath)
        {
            try
            {
                // For an element, OwnerDocument is its document. For an XmlDocument OwnerDocument
                // is null, so the node itself supplies the name table. Any exception, such as an
                // invalid XPath, yields null, so callers cannot tell a failed query from a missing
                // element.
                var nsManager = CreateNamespaceManager(node.OwnerDocument ?? node as XmlDocument);
                XmlNode elem = node.SelectSingleNode(xpath, nsManager);
                // Only the first match is used. The text is trimmed, so whitespace-only content
                // returns "" rather than null.
                return elem?.InnerText?.Trim() ?? null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Uses the same lookup as ExtractElementText but returns an attribute value. It returns
        /// null when the element or the attribute is missing, or when the query fails.
        /// </summary>
        private static string ExtractElementAttribute(XmlNode node, string xpath, string attributeName)
        {
            try
            {
                var nsManager = CreateNamespaceManager(node.OwnerDocument ?? node as XmlDocument);
                XmlNode elem = node.SelectSingleNode(xpath, nsManager);
                return elem?.Attributes?[attributeName]?.Value ?? null;
            }
            catch { return null; }
        }
        
        /// <summary>
        /// Ekstraktuje pun Party objekt iz validiranog XML-a sa svim potrebnim elementima
        /// </summary>
        private static PartyType ExtractPartyFromXml(XmlNode partyNode)
        {
            // Required parts are checked in a fixed order: EndpointID, PostalAddress,
            // PartyTaxScheme with a CompanyID, then PartyLegalEntity with a CompanyID. The first
            // missing one throws, and PartyName is the only optional part.
            try
            {
                var party = new PartyType();
                // partyNode is always an element here, so OwnerDocument is non-null.
                var nsManager = CreateNamespaceManager(partyNode.OwnerDocument);

                // EndpointID - KRITIČNO za validaciju!
                var endpointNode = partyNode.SelectSingleNode(".//cbc:EndpointID | .//ns:EndpointID", nsManager);
                // The ".//" axis searches all descendants, so for a wrapper such as
                // DespatchSupplierParty it reaches the nested Party. The first EndpointID in
                // document order is taken, with scheme "9948" when it has no schemeID attribute.
                if (endpointNode != null)
                {
                    party.EndpointID = new IdentifierType
                    {
                        schemeID = endpointNode.Attributes?["schemeID"]?.Value ?? "9948",
                        Value = endpointNode.InnerText.Trim()
                    };
                    Log.Upis_u_log("Extracted EndpointID: " + party.EndpointID.Value, "PARTY EXTRACT: ");
                }
                else
                {
                    Log.Upis_u_log("GREŠKA: EndpointID nije pronađen u Party elementu!", "PARTY EXTRACT: ");
                    throw new Exception("EndpointID mora postojati u validiranoj DespatchAdvice Party");
                }

                // PartyName - KRITIČNO za validaciju!
                var partyNameNode = partyNode.SelectSingleNode(".//cac:PartyName/cbc:Name | .//ns:PartyName/ns:Name", nsManager);
                // When PartyName is missing, the PartyName list stays unset and no error is
                // raised.
                if (partyNameNode != null)
                {
                    party.PartyName = new List<PartyNameType>
                    {
                        new PartyNameType
                        {
                            Name = new NameType { Value = partyNameNode.InnerText.Trim() }
                        }
                    };
                    Log.Upis_u_log("Extracted PartyName: " + partyNameNode.InnerText.Trim(), "PARTY EXTRACT: ");
                }

                // PostalAddress - KRITIČNO za validaciju!
                var addressNode = partyNode.SelectSingleNode(".//cac:PostalAddress | .//ns:PostalAddress", nsManager);
                // Address parts are read directly under PostalAddress. Missing ones get the
                // placeholders "N/A", "00000" and "RS" rather than causing an error.
                if (addressNode != null)
                {
                    var streetNode = addressNode.SelectSingleNode("cbc:StreetName | ns:StreetName", nsManager)?.InnerText?.Trim();
                    var cityNode = addressNode.SelectSingleNode("cbc:CityName | ns:CityName", nsManager)?.InnerText?.Trim();
                    var zoneNode = addressNode.SelectSingleNode("cbc:PostalZone | ns:PostalZone", nsManager)?.InnerText?.Trim();
                    var countryNode = addressNode.SelectSingleNode("cac:Country/cbc:IdentificationCode | ns:Country/ns:IdentificationCode", nsManager)?.InnerText?.Trim();

                    party.PostalAddress = new AddressType
                    {
                        StreetName = new NameType { Value = streetNode ?? "N/A" },
                        CityName = new NameType { Value = cityNode ?? "N/A" },
                        PostalZone = new TextType { Value = zoneNode ?? "00000" },
                        Country = new CountryType { IdentificationCode = new CodeType { Value = countryNode ?? "RS" } }
                    };
                    Log.Upis_u_log("Extracted Address: " + streetNode + ", " + cityNode + ", " + zoneNode, "PARTY EXTRACT: ");
                }
                else
                {
                    Log.Upis_u_log("GREŠKA: PostalAddress nije pronađen u Party elementu!", "PARTY EXTRACT: ");
                    throw new Exception("PostalAddress mora postojati u validiranoj DespatchAdvice Party");
                }

                // PartyTaxScheme - KRITIČNO za validaciju!
                var taxSchemeNode = partyNode.SelectSingleNode(".//cac:PartyTaxScheme | .//ns:PartyTaxScheme", nsManager);
                if (taxSchemeNode != null)
                {
                    var companyIdNode = taxSchemeNode.SelectSingleNode("cbc:CompanyID | ns:CompanyID", nsManager)?.InnerText?.Trim();
                    
                    // VAŽNO: PIB mora počinjati sa "RS"! Ako već počinje sa RS, ukloni ga pa dodaj ponovo
                    string pibWithPrefix = companyIdNode;
                    if (!string.IsNullOrWhiteSpace(companyIdNode))
                    {
                        // This normalizes the prefix to exactly one uppercase "RS": "rs101"
                        // becomes "RS101", "101" becomes "RS101", and "RS101" stays unchanged.
                        pibWithPrefix = companyIdNode.StartsWith("RS", StringComparison.OrdinalIgnoreCase) 
                            ? companyIdNode.Substring(2) 
                            : companyIdNode;
                        pibWithPrefix = "RS" + pibWithPrefix; // Uvek dodati RS
                    }
                    else
                    {
                        Log.Upis_u_log("GREŠKA: PartyTaxScheme/CompanyID je prazan!", "PARTY EXTRACT: ");
                        throw new Exception("PartyTaxScheme/CompanyID mora postojati u validiranoj DespatchAdvice");
                    }
                    
                    // The tax scheme is fixed to ID "VAT" with name "PDV". The normalized
                    // CompanyID gets scheme "9948".
                    party.PartyTaxScheme = new List<PartyTaxSchemeType>
                    {
                        new PartyTaxSchemeType
                        {
                            CompanyID = new IdentifierType { schemeID = "9948", Value = pibWithPrefix },
                            TaxScheme = new TaxSchemeType { ID = new IdentifierType { Value = "VAT" }, Name = new NameType { Value = "PDV" } }
                        }
                    };
                    Log.Upis_u_log("Extracted PartyTaxScheme/CompanyID: " + pibWithPrefix, "PARTY EXTRACT: ");
                }
                else
                {
                    Log.Upis_u_log("GREŠKA: PartyTaxScheme nije pronađen u Party elementu!", "PARTY EXTRACT: ");
                    throw new Exception("PartyTaxScheme mora postojati u validiranoj DespatchAdvice Party");
                }

                // PartyLegalEntity - KRITIČNO za validaciju!
                var legalNode = partyNode.SelectSingleNode(".//cac:PartyLegalEntity | .//ns:PartyLegalEntity", nsManager);
                // PartyLegalEntity must have a non-blank CompanyID. RegistrationName falls back to
                // "N/A". The CompanyID is copied as read, with no RS normalization and no
                // schemeID.
                if (legalNode != null)
                {
                    var regNameNode = legalNode.SelectSingleNode("cbc:RegistrationName | ns:RegistrationName", nsManager)?.InnerText?.Trim();
                    var legalCompanyIdNode = legalNode.SelectSingleNode("cbc:CompanyID | ns:CompanyID", nsManager)?.InnerText?.Trim();
                    
                    // OBAVEZNO postoji CompanyID! Ako nema nešto nije kako treba
                    if (string.IsNullOrWhiteSpace(legalCompanyIdNode))
                    {
                        Log.Upis_u_log("GREŠKA: PartyLegalEntity/CompanyID je prazan!", "PARTY EXTRACT: ");
                        throw new Exception("PartyLegalEntity/CompanyID mora postojati u validiranoj DespatchAdvice");
                    }
                    
                    party.PartyLegalEntity = new List<PartyLegalEntityType>
                    {
                        new PartyLegalEntityType
                        {
                            RegistrationName = new NameType { Value = regNameNode ?? "N/A" },
                            CompanyID = new IdentifierType { Value = legalCompanyIdNode }
                        }
                    };
                    Log.Upis_u_log($"Extracted PartyLegalEntity: {regNameNode}, CompanyID: {legalCompanyIdNode}", "PARTY EXTRACT: ");
                }
                else
                {
                    Log.Upis_u_log("GREŠKA: PartyLegalEntity nije pronađen u Party elementu!", "PARTY EXTRACT: ");
                    throw new Exception("PartyLegalEntity mora postojati u validiranoj DespatchAdvice Party");
                }

                return party;
            }
            catch (Exception ex)
            {
                // The error is logged under PARTY EXTRACT and rethrown. The calling build logs it
                // a second time in its own catch before rethrowing.
                Log.Upis_u_log($"Greška pri ekstraktovanju Party podataka: {ex.Message}", "PARTY EXTRACT: ");
                throw;
            }
        }

        /// <summary>
        /// doc must not be null, because its NameTable is read; inside ExtractElementText a null
        /// doc ends up as a null result. The "ns" prefix lets queries match elements that sit in
        /// the DespatchAdvice-2 root namespace instead of cac or cbc.
        /// </summary>
        private static XmlNamespaceManager CreateNamespaceManager(XmlDocument doc)
        {
            XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
            nsManager.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            nsManager.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            nsManager.AddNamespace("cec", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2");
            nsManager.AddNamespace("sbt", "http://mfin.gov.rs/srbdt/srbdtext");
            nsManager.AddNamespace("ns", "urn:oasis:names:specification:ubl:schema:xsd:DespatchAdvice-2");
            nsManager.AddNamespace("ns2", "urn:oasis:names:specification:ubl:schema:xsd:ReceiptAdvice-2");
            return nsManager;
        }

        private static System.Xml.Linq.XElement ConvertXmlNodeToXElement(XmlNode node)
        {
            // ImportNode deep-copies the node into a throwaway document, because a node from
            // another document cannot be appended directly. OuterXml then serializes just that
            // subtree, and XElement.Parse reads it back.
            XmlDocument tempDoc = new XmlDocument();
            XmlNode clonedNode = tempDoc.ImportNode(node, true);
            tempDoc.AppendChild(clonedNode);
            return System.Xml.Linq.XElement.Parse(tempDoc.OuterXml);
        }

        private static XmlElement ConvertXElementToXmlElement(System.Xml.Linq.XElement xElement)
        {
            // ReadNode reads the element from the XElement's reader. The returned node belongs to
            // doc but is not appended to it, and since the input is a single element, the cast to
            // XmlElement holds.
            XmlDocument doc = new XmlDocument();
            using (var reader = xElement.CreateReader())
            {
                return (XmlElement)doc.ReadNode(reader);
            }
        }
    }
}
