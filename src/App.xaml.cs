using System.IO;
using System.Xml.Linq;
using System.Windows;

namespace SoftwareDownload
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new WindowNew().Show();

            // Library.xml is the file WindowNew saves in the working folder.
            if (File.Exists("Library.xml"))
                new Window { Content = new SoftPanel { Notes = XElement.Load("Library.xml").Elements("Software") } }.Show();
        }
    }
}
