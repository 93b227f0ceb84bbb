/*
 * Turns a plain text list of download links into a Library XML document. A chosen UTF-8 text file
 * is read line by line. Heading lines set the current software name, single URLs each become a
 * Software element, and runs of numbered part URLs are gathered until the last part and then
 * become one element. GetLang and GetCategory guess each element's language and category from the
 * name and URL through ordered substring tests. The result is shown in a text box and written to
 * Library.xml in the current directory, replacing any earlier file.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Windows;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SoftwareDownload
{
    /// <summary>
    /// WindowNew.xaml 的交互逻辑
    /// </summary>
    public partial class WindowNew : Window
    {
        /// <summary>
        /// One dialog instance serves every click, and all its options are set again before each
        /// showing.
        /// </summary>
        OpenFileDialog openFileDialog = new OpenFileDialog();
        public WindowNew()
        {
            InitializeComponent();
        }

        #region openFileDialog
        private void buttonOpenTXT_Click(object sender, RoutedEventArgs e)
        {
            openFileDialog.AddExtension = true;

            openFileDialog.CheckFileExists = true;

            openFileDialog.CheckPathExists = true;

            openFileDialog.DefaultExt = ".TXT";

            openFileDialog.Filter = "文本文件|*.TXT";

            openFileDialog.FilterIndex = 0;

            openFileDialog.Multiselect = false;

            openFileDialog.Title = "选择路径格式的文本文件";

            openFileDialog.ValidateNames = true;

            // ShowDialog returns false on cancel, and the method then returns with the text box
            // and Library.xml untouched.
            if (openFileDialog.ShowDialog().Value) textBlockPath.Text = openFileDialog.FileName;
            else return;

            // The box first shows only the empty root with its timestamp. The full document
            // replaces it only after every line has parsed, so an exception while parsing leaves
            // this view and saves no file.
            textBoxXml.Clear();
            
            XElement xmlFile = new XElement("Library",
                    new XAttribute("DateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));

            textBoxXml.Text = xmlFile.ToString();

            // State carried across lines: name is the latest heading (empty until one appears),
            // url1 collects the parts of an open group, n is the current part number and m the
            // part total. An m of zero means no group is open.
            string name = "";
            string url1 = "";
            int n = 0;
            int m = 0;

            // The whole file is read at once as UTF-8; each line's surrounding white space is
            // ignored below.
            string[] lines = File.ReadAllLines(textBlockPath.Text, Encoding.UTF8);
            
            foreach (string line in lines)
            {
                string str = line.Trim();

                // A URL without "_001_" while no group is open is a complete entry. Url2 to Url4
                // get empty url elements so every entry has the same shape.
                if (str.StartsWith("http", StringComparison.OrdinalIgnoreCase) && str.IndexOf("_001_", StringComparison.OrdinalIgnoreCase) == -1 && m == 0)
                {
                    xmlFile.Add(new XElement("Software",
                                new XElement("Name", name),
                                new XElement("Language", GetLang(name, str)),
                                new XElement("Category", GetCategory(name, str)),
                                new XElement("Url1", new XElement("url", str)),
                                new XElement("Url2", new XElement("url", "")),
                                new XElement("Url3", new XElement("url", "")),
                                new XElement("Url4", new XElement("url", ""))
                                ));
                }
                else if (str.StartsWith("http", StringComparison.OrdinalIgnoreCase) && (str.IndexOf("_001_", StringComparison.OrdinalIgnoreCase) != -1 || m != 0))
                {
                    // The part numbers are read after whichever marker is found, preferring dlm_;
                    // with neither, -1 + 4 removes only the first three characters.
                    int niu = str.IndexOf("dlm_", StringComparison.OrdinalIgnoreCase);
                    int jim = str.IndexOf("bit_", StringComparison.OrdinalIgnoreCase);
                    // Example: ".../Foo_dlm_002_003.sfx.exe" leaves "002_003.sfx.exe", then
                    // "002_003" once the extension is cut, so n = 2 and m = 3. A part URL without
                    // ".sfx.exe" makes Remove throw, and non-numeric parts make int.Parse throw.
                    string niujim = str.Remove(0, (niu == -1 ? jim : niu) + 4);
                    niujim = niujim.Remove(niujim.IndexOf(".sfx.exe"));
                    n = int.Parse(niujim.Split('_')[0]);
                    // The total is taken from the first part only; later parts update just n.
                    if (m == 0)
                        m = int.Parse(niujim.Split('_')[1]);

                    url1 += str + "\r\n";

                    // The group closes on the part whose number equals the total, whatever order
                    // the lines came in. Its Language and Category come from that closing URL
                    // alone.
                    if (n == m)
                    {
                        n = m = 0;
                        
                        // Trim drops the last line break, so the single url element holds one URL
                        // per line.
                        url1 = url1.Trim();

                        xmlFile.Add(new XElement("Software",
                                    new XElement("Name", name),
                                    new XElement("Language", GetLang(name, str)),
                                    new XElement("Category", GetCategory(name, str)),
                                    new XElement("Url1", new XElement("url", url1)),
                                    new XElement("Url2", new XElement("url", "")),
                                    new XElement("Url3", new XElement("url", "")),
                                    new XElement("Url4", new XElement("url", ""))
                                    ));
                        // Cleared after each group so the next group starts empty. With n and m
                        // reset, the next URL without "_001_" is read as a single entry again.
                        url1 = "";
                    }
                }
                else if (!string.IsNullOrWhiteSpace(str) && !str.Equals("Win", StringComparison.OrdinalIgnoreCase) && !str.Equals("macOS", StringComparison.OrdinalIgnoreCase) && !str.Equals("Linux", StringComparison.OrdinalIgnoreCase))
                {
                    // Strips surrounding ':' and then '#', then white space, so "# AutoCAD:" becomes
                    // "AutoCAD".
                    string tempname = str.Trim(':').Trim('#').Trim();
                    // Blank lines and the Win, macOS and Linux headings are skipped and keep the
                    // current name. Any other non-URL line replaces the name, even inside an open
                    // group.
                    name = tempname;
                }
            }

            // Save writes relative to the current working directory and overwrites any existing
            // Library.xml.
            textBoxXml.Text = xmlFile.ToString();
            xmlFile.Save("Library.xml");
        }
        #endregion



        #region Lang
        /// <summary>
        /// Tests case-insensitive substrings of the URL in a fixed order and returns the first
        /// language matched, so a URL holding both an English and a French token counts as English.
        /// Brazilian_Portuguese is tested before Portuguese so that the longer name wins. Only the
        /// multilingual test also looks at the name, and anything unmatched gets the final fallback
        /// label.
        /// </summary>
        private string GetLang(string name, string line)
        {
            if (line.IndexOf("English", StringComparison.OrdinalIgnoreCase) != -1 ||
                line.IndexOf("Enu_", StringComparison.OrdinalIgnoreCase) != -1 ||
                line.IndexOf("en-us", StringComparison.OrdinalIgnoreCase) != -1 ||
                line.IndexOf("_EN_", StringComparison.OrdinalIgnoreCase) != -1 ||
                line.IndexOf("_UK.", StringComparison.OrdinalIgnoreCase) != -1)
                return "English";
            else if (line.IndexOf("French", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("France", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("_FRA_", StringComparison.OrdinalIgnoreCase) != -1)
                return "French";
            else if (line.IndexOf("German", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("Germany", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("_DEU_", StringComparison.OrdinalIgnoreCase) != -1)
                return "German";
            else if (line.IndexOf("Italian", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("_ITA_", StringComparison.OrdinalIgnoreCase) != -1)
                return "Italian";
            else if (line.IndexOf("Korean", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("_KOR_", StringComparison.OrdinalIgnoreCase) != -1)
                return "Korean";
            else if (line.IndexOf("Japanese", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("_JPN_", StringComparison.OrdinalIgnoreCase) != -1)
                return "Japanese";
            else if (line.IndexOf("Spanish", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("_ESP_", StringComparison.OrdinalIgnoreCase) != -1)
                return "Spanish";
            else if (line.IndexOf("Brazilian_Portuguese", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("_PTB_", StringComparison.OrdinalIgnoreCase) != -1)
                return "Brazilian Portuguese";
            else if (line.IndexOf("Portuguese", StringComparison.OrdinalIgnoreCase) != -1)
                return "Portuguese";
            else if (line.IndexOf("Russian", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("_RUS_", StringComparison.OrdinalIgnoreCase) != -1)
                return "Russian";
            else if (line.IndexOf("Chinese_Simplified", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("Simplified_Chinese", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("_CHS_", StringComparison.OrdinalIgnoreCase) != -1)
                return "Chinese Simplified";
            else if (line.IndexOf("Chinese_Traditional", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("Traditional_Chinese", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("_CHT_", StringComparison.OrdinalIgnoreCase) != -1)
                return "Chinese Traditional";
            else if (line.IndexOf("Czech", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("_CSY_", StringComparison.OrdinalIgnoreCase) != -1)
                return "Czech";
            else if (line.IndexOf("Polish", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("_PLK_", StringComparison.OrdinalIgnoreCase) != -1)
                return "Polish";
            else if (line.IndexOf("Hungarian", StringComparison.OrdinalIgnoreCase) != -1)
                return "Hungarian";
            else if (line.IndexOf("Sweden", StringComparison.OrdinalIgnoreCase) != -1)
                return "Sweden";
            else if (line.IndexOf("Austria", StringComparison.OrdinalIgnoreCase) != -1)
                return "Austria";
            else if (line.IndexOf("Norway", StringComparison.OrdinalIgnoreCase) != -1)
                return "Norway";
            else if (line.IndexOf("EFGJKPS", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("Multilingual", StringComparison.OrdinalIgnoreCase) != -1 ||
                     line.IndexOf("_ML_", StringComparison.OrdinalIgnoreCase) != -1 ||
                     name.IndexOf("Multilanguage", StringComparison.OrdinalIgnoreCase) != -1)
                return "多语言";
            else
                return "未识别";
        }
        #endregion

        #region Category
        /// <summary>
        /// Builds a '|'-separated category from a fixed prefix, then a year if one is found, then a
        /// product name. Years are tried newest first, from 2021 down to 2008, in the name or as
        /// /year/ or _year_ in the URL. With no year nothing is added, so the product follows the
        /// prefix directly.
        /// </summary>
        private string GetCategory(string name, string line)
        {
            // Temp is the name with spaces, the vendor word and the years 2019 to 2021 removed, so
            // product tests match names written with or without spaces; older years stay in it.
            string Temp = name.Replace(" ", "").Replace("Autodesk", "").Replace("2021", "").Replace("2020", "").Replace("2019", "");
            string 分类 = "Autodesk|";

            if (name.IndexOf("2021") != -1 || line.IndexOf("/2021/") != -1 || line.IndexOf("_2021_") != -1) 分类 += "2021|";
            else if (name.IndexOf("2020") != -1 || line.IndexOf("/2020/") != -1 || line.IndexOf("_2020_") != -1) 分类 += "2020|";
            else if (name.IndexOf("2019") != -1 || line.IndexOf("/2019/") != -1 || line.IndexOf("_2019_") != -1) 分类 += "2019|";
            else if (name.IndexOf("2018") != -1 || line.IndexOf("/2018/") != -1 || line.IndexOf("_2018_") != -1) 分类 += "2018|";
            else if (name.IndexOf("2017") != -1 || line.IndexOf("/2017/") != -1 || line.IndexOf("_2017_") != -1) 分类 += "2017|";
            else if (name.IndexOf("2016") != -1 || line.IndexOf("/2016/") != -1 || line.IndexOf("_2016_") != -1) 分类 += "2016|";
            else if (name.IndexOf("2015") != -1 || line.IndexOf("/2015/") != -1 || line.IndexOf("_2015_") != -1) 分类 += "2015|";
            else if (name.IndexOf("2014") != -1 || line.IndexOf("/2014/") != -1 || line.IndexOf("_2014_") != -1) 分类 += "2014|";
            else if (name.IndexOf("2013") != -1 || line.IndexOf("/2013/") != -1 || line.IndexOf("_2013_") != -1) 分类 += "2013|";
            else if (name.IndexOf("2012") != -1 || line.IndexOf("/2012/") != -1 || line.IndexOf("_2012_") != -1) 分类 += "2012|";
            else if (name.IndexOf("2011") != -1 || line.IndexOf("/2011/") != -1 || line.IndexOf("_2011_") != -1) 分类 += "2011|";
            else if (name.IndexOf("2010") != -1 || line.IndexOf("/2010/") != -1 || line.IndexOf("_2010_") != -1) 分类 += "2010|";
            else if (name.IndexOf("2009") != -1 || line.IndexOf("/2009/") != -1 || line.IndexOf("_2009_") != -1) 分类 += "2009|";
            else if (name.IndexOf("2008") != -1 || line.IndexOf("/2008/") != -1 || line.IndexOf("_2008_") != -1) 分类 += "2008|";

            // Names without " for ", or with " for " plus a mac, linux, PC or Win mention, go
            // through the product list. Appending a space lets " mac" at the very end of the name
            // match. Other " for " names try three products and otherwise keep the text before "
            // for ".
            if (name.IndexOf(" for ", StringComparison.OrdinalIgnoreCase) == -1 ||
                (name.IndexOf(" for ", StringComparison.OrdinalIgnoreCase) != -1 &&
                 ((name + " ").IndexOf(" mac ", StringComparison.OrdinalIgnoreCase) != -1 ||
                  (name + " ").IndexOf(" linux ", StringComparison.OrdinalIgnoreCase) != -1 ||
                  name.IndexOf("for PC", StringComparison.OrdinalIgnoreCase) != -1 ||
                  name.IndexOf("for Win", StringComparison.OrdinalIgnoreCase) != -1)))
            {
                // The first match wins, so longer names are placed before shorter ones they
                // contain. With no match, Temp itself is appended: a name of "Foo 2020 for Mac"
                // with a /2020/ URL gives prefix|2020|FooforMac.
                if (Temp.IndexOf("Alias", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Alias");
                else if (Temp.IndexOf("Screencast", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Screencast");

                else if (Temp.IndexOf("AutoCAD", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("AutoCAD");
                else if (Temp.IndexOf("Revit", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Revit");
                else if (Temp.IndexOf("3dsMax", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("3ds Max");
                else if (Temp.IndexOf("Inventor", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Inventor");
                else if (Temp.IndexOf("Vault", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Vault");
                else if (Temp.IndexOf("DWGTrueView", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("DWG TrueView");
                else if (Temp.IndexOf("PointLayout", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Point Layout");
                else if (Temp.IndexOf("Dynamo", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Dynamo");
                else if (Temp.IndexOf("RobotStructuralAnalysis", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Robot Structural Analysis");
                else if (Temp.IndexOf("VehicleTracking", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Vehicle Tracking");
                else if (Temp.IndexOf("InfrastructurePartsEditor", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Infrastructure Parts Editor");
                else if (Temp.IndexOf("AdvanceSteel", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Advance Steel");
                else if (Temp.IndexOf("Fabrication", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Fabrication");
                else if (Temp.IndexOf("DesignSuiteUltimate", StringComparison.OrdinalIgnoreCase) != -1 ||
                         Temp.IndexOf("DesignUltimate", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Design Suite Ultimate");

                else if (Temp.IndexOf("DesignSuiteStandard", StringComparison.OrdinalIgnoreCase) != -1 ||
                         Temp.IndexOf("DesignStandard", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Design Suite Standard");

                else if (Temp.IndexOf("Civil3D", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Civil 3D");
                else if (Temp.IndexOf("Plant3D", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Plant 3D");
                else if (Temp.IndexOf("VRED", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("VRED");
                else if (Temp.IndexOf("Navisworks", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Navisworks");
                else if (Temp.IndexOf("ReCap", StringComparison.OrdinalIgnoreCase) != -1 ||
                         line.IndexOf("ReCap", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("ReCap");
                else if (Temp.IndexOf("LicensingService", StringComparison.OrdinalIgnoreCase) != -1 ||
                         line.IndexOf("adsklicensinginstaller", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("AdskLicensing");
                else if (Temp.IndexOf("SketchBook", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("SketchBook");
                else if (Temp.IndexOf("Fusion", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Fusion 360");

                else if (Temp.IndexOf("Maya", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Maya");
                else if (Temp.IndexOf("Infraworks", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Infraworks");

                else if (Temp.IndexOf("FlameEducation", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Flame Education");
                else if (Temp.IndexOf("Flame", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Flame");
                else if (Temp.IndexOf("Flare", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Flare");
                else if (Temp.IndexOf("Lustre", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Lustre");

                else if (Temp.IndexOf("HSMWorks", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("HSMWorks");
                else if (Temp.IndexOf("NetFabb", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("NetFabb");
                else if (Temp.IndexOf("TruComposites", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("TruComposites");
                else if (Temp.IndexOf("StormandSanitaryAnalysis", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Storm and Sanitary Analysis");

                else 分类 += Temp;

            }
            else if (Temp.IndexOf("Dynamo", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Dynamo");
            else if (Temp.IndexOf("Arnold", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Arnold");
            else if (Temp.IndexOf("Screencast", StringComparison.OrdinalIgnoreCase) != -1) 分类 += ("Screencast");
            else
            {
                // Example: the name "Bar 2018 for Baz" has no platform after " for " and matches
                // none of the three, giving prefix|2018|Bar 2018. This branch runs only when " for
                // " is present, so IndexOf is never -1 here.
                分类 += name.Remove(name.IndexOf(" for ", StringComparison.OrdinalIgnoreCase));
            }
            return 分类;
        }
        #endregion
    }
}
