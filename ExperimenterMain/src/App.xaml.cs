using System;
using System.IO;
using System.Windows;

using SciChart.Charting.Visuals;
using Syncfusion.Licensing;

namespace ExperimenterMain {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        /// <summary>
        /// Registered here so licences exist before the main window creates any chart or Syncfusion
        /// control.
        /// </summary>
        public App() {
            // Note: This license is for the
            //     [SciSharp Charting for WPF SciChart.Charting]
            // which starts with a 30 day trial period. Afterwards it has to be
            // changed to a valid license key.
            SciChartSurface.SetRuntimeLicenseKey(
                "SCICHART-RUNTIME-LICENSE-KEY");

            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION-LICENSE-KEY-1");
            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION-LICENSE-KEY-2");
        }

        protected override void OnStartup(StartupEventArgs e) {
            // Reporting only; the runtime still ends the process after this handler returns.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => {
                var ex = args.ExceptionObject as Exception;
                MessageBox.Show($"Error: {ex.Message}", "Unhandled Thread Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            };

            // Closing the main window ends the app even with other windows open.
            Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            // The language override must precede creating any element and may be applied only once
            // per type.
            try {

                // xaml uses language... force language to system kernel
                FrameworkElement.LanguageProperty.OverrideMetadata(
                    typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(
                        System.Windows.Markup.XmlLanguage.GetLanguage(
                            System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)
                      )
                );

                // Main window errors are not caught here, since StartupUri creates it after
                // OnStartup returns.
                base.OnStartup(e);

            }
            catch (FileNotFoundException fnfe) {

                string strMessage = "File not found at startup: " + fnfe.Message;
                MessageBox.Show(strMessage);

            }
            catch (Exception ex) {
                MessageBox.Show("Problem at startup: " + ex.Message);
            }
        }
    }
}
