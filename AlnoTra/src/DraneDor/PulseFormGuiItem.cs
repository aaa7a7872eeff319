/*
 * Pairs a pulse-form enum value with an icon and a display label for the user interface. The
 * constructor picks both once, and read-only properties expose them. Icons load from pack URIs
 * into the application's resource assembly through a helper that builds a BitmapImage.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AlnoTra.DraneDor
{
    public class PulseFormGuiItem
    {
        private readonly enPulseForm m_PulseForm;
        private readonly ImageSource m_PulseFormIcon;
        private readonly string m_PulseFormLabel;

        public enPulseForm PulseForm
        {
            get { return m_PulseForm; }
        }

        public ImageSource PulseFormIcon
        {
            get { return m_PulseFormIcon; }
        }

        public string PulseFormLabel
        {
            get { return m_PulseFormLabel; }
        }

        /// <summary>
        /// Each of the four known forms maps to one image URI and one label. Any other value, such
        /// as an integer cast outside the enum, throws ArgumentOutOfRangeException naming the
        /// parameter.
        /// </summary>
        public PulseFormGuiItem(enPulseForm pulseForm)
        {
            m_PulseForm = pulseForm;
            switch (pulseForm)
            {
                case enPulseForm.BiphasicNegPos:
                    m_PulseFormIcon = CreateLocalBitmapImage("pack://application:,,,/AlnoTra;component/DraneDor/Resources/Images/PulseForm_BiPhasic_NegPos.png");
                    m_PulseFormLabel = "Biphasic (-/+)";
                    break;
                case enPulseForm.BiphasicPosNeg:
                    m_PulseFormIcon = CreateLocalBitmapImage("pack://application:,,,/AlnoTra;component/DraneDor/Resources/Images/PulseForm_BiPhasic_PosNeg.png");
                    m_PulseFormLabel = "Biphasic (+/-)";
                    break;
                case enPulseForm.MonophasicNeg:
                    m_PulseFormIcon = CreateLocalBitmapImage("pack://application:,,,/AlnoTra;component/DraneDor/Resources/Images/PulseForm_MonoPhasic_Neg.png");
                    m_PulseFormLabel = "Monophasic (-)";
                    break;
                case enPulseForm.MonophasicPos:
                    m_PulseFormIcon = CreateLocalBitmapImage("pack://application:,,,/AlnoTra;component/DraneDor/Resources/Images/PulseForm_MonoPhasic_Pos.png");
                    m_PulseFormLabel = "Monophasic (+)";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("pulseForm", pulseForm, null);
            }
        }

        /// <summary>
        /// Equality rests only on the pulse form. Two separately built items for the same form
        /// compare equal, even though their icon objects differ.
        /// </summary>
        public bool Equals(PulseFormGuiItem other)
        {
            return PulseForm.Equals(other.PulseForm);
        }

        /// <summary>
        /// The source URI is assigned between BeginInit and EndInit. The image then initialises
        /// with that source when EndInit runs.
        /// </summary>
        private static BitmapImage CreateLocalBitmapImage(string uriImagePath)
        {
            BitmapImage bmi = new BitmapImage();
            bmi.BeginInit();
            bmi.UriSource = new Uri(uriImagePath);
            bmi.EndInit();
            return bmi;
        }
    }
}
