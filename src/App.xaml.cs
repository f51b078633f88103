/*
 * Runs a licence check at startup and shuts the dispatcher down, ending the application, unless
 * the licensing library returns the one expected code.
 */
using System;
using System.Windows;
using MediaSuite.Core;

namespace RingFactory
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            int returnResult = 0;

            string dataFile = FileUtil.FixFolderPath(AppDomain.CurrentDomain.BaseDirectory) + @"data.xml";
            string pubKey = "<LICENSE_KEY>";
            int expectedResult = 40941;
            // Startup continues only when this call returns exactly expectedResult; every other
            // value takes the shutdown branch below.
            returnResult = com.softwarekey.ClientLib.InstantPLUS.Ip2LibManaged.CallInstantPLUS(0, pubKey, dataFile);

            if (expectedResult != returnResult)
            {
                // no license, trial or an invalid license
                Application.Current.Dispatcher.InvokeShutdown();		// terminate
                return;
            }
        }
    }
}
