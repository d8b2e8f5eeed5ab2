/*
 * Checks the setup round trip on the shared hub. LoadSetup parses Params attributes into
 * ConfigFields and CommunicationFields, both write themselves back into the same Params element,
 * and the saved XML reloads to the same values. Changing the stored security version after saving
 * makes the reload flag the setup as tampered and publish an alert. Unknown processors and broken
 * XML are refused, and the credential encoding round-trips but rejects a changed digit.
 */
using System.Collections.Generic;
using System.Xml;
using Messaging;
using Messaging.Messages;
using Xunit;
using ZalraVex.Interface;

namespace HardwareLibrary.Tests
{
    public class SetupTests
    {
        [Fact]
        public void Setup_is_loaded_saved_back_and_a_changed_one_is_caught_as_tampered()
        {
            var ei = Hub.Ei;
            // EiPort and ScreenNumber come in as attribute text and are read as integers, and
            // ReportingEndpoint is parsed into its enum.
            Assert.True(ei.LoadSetup(Hub.Setup("Processor=\"MivoNoGateway\" LocationId=\"loc-1\" UseTips=\"True\" ScreenNumber=\"2\" " +
                                               "ReportingEndpoint=\"Staging\" EiPort=\"8123\" TestMode=\"True\" GiftServer=\"G1\"")));
            Assert.Equal("MivoNoGateway", ei.ConfigFields.Processor);
            Assert.Equal("loc-1", ei.ConfigFields.LocationId);
            Assert.True(ei.ConfigFields.UseTips);
            Assert.Equal(2, ei.ConfigFields.ScreenNumber);
            Assert.Equal(eReportingEndpoint.Staging, ei.CommunicationFields.ReportingEndpoint);
            Assert.Equal(8123, ei.CommunicationFields.EiPort);
            Assert.True(ei.CommunicationFields.InTestMode);

            // Saved back as the Setup window does: both field objects write the Params element.
            ei.ConfigFields.security = "secret";
            ei.ConfigFields.securityVersion = 1;
            ei.ConfigFields.UseLevel2 = true;
            ei.CommunicationFields.GiftServer = "G2";
            // Both objects write into the one Params element of DocParams, so DocParams.OuterXml
            // then holds the whole saved setup.
            var parameters = ei.DocParams.DocumentElement.GetElement("Params");
            ei.CommunicationFields.setParameters(parameters);
            ei.ConfigFields.setParameters(parameters);
            var saved = ei.DocParams.OuterXml;
            // The security value is not written as plain text, yet the reload restores it, so it
            // is stored in another form.
            Assert.DoesNotContain("secret", saved);

            // ConfigFields is cleared first, so the values checked next can only come from the
            // reloaded XML.
            ei.ConfigFields.Clear();
            Assert.True(ei.LoadSetup(saved));
            Assert.False(ei.ConfigFields.isTampered);
            Assert.False(ei.ConfigFields.EncryptedSwipe);
            Assert.Equal("secret", ei.ConfigFields.security);
            Assert.True(ei.ConfigFields.UseLevel2);
            Assert.Equal("G2", ei.CommunicationFields.GiftServer);
            Assert.Equal(eReportingEndpoint.Staging, ei.CommunicationFields.ReportingEndpoint);

            // A changed security version no longer matches the hash: the setup is still taken,
            // flagged, with encrypted swipes forced on.
            var doc = new XmlDocument();
            doc.LoadXml(saved);
            // Only the Version attribute is changed before the reload.
            doc.DocumentElement.GetElement("Params").SetAttribute("Version", "2");
            var alerts = new List<string>();
            // The alert handler is registered before LoadSetup so its message is caught, and
            // UnRegister in finally stops the handler from outliving the test.
            MessageBus.Receive<ShowExceptionMessage>(this, m => alerts.Add(m.Message));
            try
            {
                Assert.True(ei.LoadSetup(doc.OuterXml));
            }
            finally
            {
                MessageBus.UnRegister(this);
            }
            Assert.True(ei.ConfigFields.isTampered);
            Assert.True(ei.ConfigFields.EncryptedSwipe);
            Assert.Contains(alerts, a => a.Contains("tampered"));
        }

        [Fact]
        public void A_setup_without_a_known_processor_or_not_XML_is_refused()
        {
            var ei = Hub.Ei;
            // A processor name the hub does not know and text that is not well-formed XML both
            // make LoadSetup return false.
            Assert.False(ei.LoadSetup(Hub.Setup("Processor=\"Nowhere\"")));
            Assert.False(ei.LoadSetup("<Document"));
        }

        [Fact]
        public void Stored_credential_is_encoded_and_decoded()
        {
            var encoded = Hatzfana.hatzfen("SourceKey-123");
            // The output is lowercase hex, and encoding the same text twice gives different
            // results; decoding still returns the input.
            Assert.Matches("^[0-9a-f]+$", encoded);
            Assert.NotEqual(Hatzfana.hatzfen("SourceKey-123"), encoded);
            Assert.Equal("SourceKey-123", Hatzfana.iHatzfen(encoded));
            // One changed hex digit fails the CRC.
            var changed = (encoded[0] == '0' ? "1" : "0") + encoded.Substring(1);
            Assert.Equal("", Hatzfana.iHatzfen(changed));
        }
    }
}
