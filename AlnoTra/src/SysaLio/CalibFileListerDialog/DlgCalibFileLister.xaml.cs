/*
 * Is the code-behind for the calibration file dialog. The view model passed in becomes the
 * DataContext only when the window loads, and the file list is filled right after. Moving the
 * mouse over a sparkline shows its X : Y value at the pointer, and OK closes the dialog with a
 * true result.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Syncfusion.UI.Xaml.Charts;

namespace AlnoTra.SysaLio.CalibFileListerDialog
{
    /// <summary>
    /// Interaction logic for DlgCalibFileLister.xaml
    /// </summary>
    public partial class DlgCalibFileLister : Window
    {
        private readonly DlgCalibFileListerViewModel _viewModel;

        public DlgCalibFileLister(DlgCalibFileListerViewModel vm)
        {
            InitializeComponent();
            _viewModel= vm;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext is set before LoadTestData, so the bindings are already attached
            // when files are added to the observable collection.
            DataContext = _viewModel;
            _viewModel.LoadTestData();
        }

        private void Sparkline_MouseMove(object sender, SparklineMouseMoveEventArgs args)
        {
            // Reuses the first ContentPresenter in the sparkline panel, so only one red label is
            // ever created for each panel.
            var textBlock = args.RootPanel.Children.Cast<UIElement>().FirstOrDefault(i => i is ContentPresenter) as ContentPresenter;
            if (textBlock is null)
            {
                textBlock = new ContentPresenter();
                args.RootPanel.Children.Add(textBlock);

                TextBlock.SetForeground(textBlock, new SolidColorBrush(Colors.Red));
                TextBlock.SetFontSize(textBlock, 12);
            }

            textBlock.Content = $"{args.Value.X} : {args.Value.Y}";
            // The label is arranged with its top-left corner at the pointer's coordinate.
            textBlock.Arrange(new Rect(args.Coordinate.X, args.Coordinate.Y, textBlock.ActualWidth, textBlock.ActualHeight));
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
