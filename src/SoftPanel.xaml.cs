/*
 * A panel that turns a sequence of software XML elements into SoftInfo rows, one per element,
 * added to its stack panel in order.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Collections.Generic;

namespace SoftwareDownload
{
    /// <summary>
    /// SoftPanel.xaml 的交互逻辑
    /// </summary>
    public partial class SoftPanel
    {
        public SoftPanel()
        {
            InitializeComponent();
        }
        private IEnumerable<XElement> _Notes;
        public IEnumerable<XElement> Notes
        {
            get
            {
                return this._Notes;
            }
            set
            {
                // Only the first non-null assignment is taken, and later ones are ignored so rows
                // are never added twice. The value must not be null, or the loop below throws.
                if (this._Notes != null) return;
                this._Notes = value;
                foreach (XElement item in value)
                {
                    SoftInfo sfi = new SoftInfo();

                    // Each field is set only when its child exists, so missing fields stay blank;
                    // if there are duplicates, Element takes the first.
                    if (item.Elements("Name").Count() > 0) sfi.S_Name = item.Element("Name").Value;
                    if (item.Elements("File").Count() > 0) sfi.softFile.Text = item.Element("File").Value;
                    if (item.Elements("Edition").Count() > 0) sfi.softEdition.Text = item.Element("Edition").Value;
                    if (item.Elements("SHA-1").Count() > 0) sfi.softSHA1.Text = item.Element("SHA-1").Value;

                    // One url (or plain text) in Url1 uses its Value; several are joined one per line.
                    if (item.Elements("Url1").Nodes().Count() == 1) sfi.softUrl1.Text = item.Element("Url1").Value;
                    else if (item.Element("Url1") != null)
                    {
                        string urlString = "";
                        // The text of every Url1, whether plain or in url elements.
                        foreach (XText subItem in item.Elements("Url1").DescendantNodes().OfType<XText>())
                        {
                            urlString += subItem.Value + "\r\n";
                        }
                        // Trim drops the final line break. WindowNew writes several URLs into one
                        // url element, which counts as one node, so that case takes the first
                        // branch with its line breaks kept.
                        sfi.softUrl1.Text = urlString.Trim();
                    }
                    stackPanel.Children.Add(sfi);
                }
            }
        }
    }
}
