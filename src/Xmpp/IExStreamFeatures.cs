/*
 * Parses a stream features packet given as text into the lists of mechanism names and compression
 * method names it advertises. Read the lists only after Parse has run; each stays null, unless set
 * elsewhere, until a matching element is parsed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
namespace Xmpp
{
    public abstract class IExStreamFeatures
    {
        public List<string> Mechanisms { get; set; }

        public List<string> Compression { get; set; }

        public void Parse(string packet)
        {
            // Turns <stream:features> into <stream>, so the text parses without a declaration for
            // the stream prefix and matches the local-name check below.
            packet = packet.Replace(":features", "");

            XDocument xDoc = new XDocument();
            try
            {
                xDoc = XDocument.Parse(packet, LoadOptions.None);
            }
            catch (Exception)
            {
                // Malformed text leaves both lists as they were.
                return;
            }

            foreach (XElement el in xDoc.Elements())
            {
                if (el.Name.LocalName == "stream")
                {
                    foreach (XElement feature in el.Elements())
                    {
                        switch (feature.Name.LocalName)
                        {
                            case "mechanisms":
                                // Replaced on each mechanisms element; for example,
                                // <mechanisms><mechanism>PLAIN</mechanism></mechanisms> yields
                                // [PLAIN], and children with any other name are skipped.
                                Mechanisms = new List<string>();
                                foreach (XElement mech in feature.Elements())
                                {
                                    switch (mech.Name.LocalName)
                                    {
                                        case "mechanism":
                                            Mechanisms.Add(mech.Value);
                                            break;
                                    }
                                }
                                break;
                            case "compression":
                                Compression = new List<string>();
                                foreach (XElement comp in feature.Elements())
                                {
                                    switch (comp.Name.LocalName)
                                    {
                                        case "method":
                                            Compression.Add(comp.Value);
                                            break;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }
    }
}
