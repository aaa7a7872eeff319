// Stand-in for Syncfusion's DockingManager (Syncfusion.Windows.Tools.Controls, WPF docking), a
// renderer that no registry serves: a plain control that keeps its windows and the docking
// settings given to each of them; it docks nothing. The dock state it saves and loads is the
// state of each window, by name.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;

namespace Syncfusion.Windows.Tools.Controls
{
    [ContentProperty("Children")]
    public class DockingManager : Control
    {
        public static readonly DependencyProperty DockAbilityProperty = DependencyProperty.RegisterAttached("DockAbility", typeof(DockAbility), typeof(DockingManager));
        public static readonly DependencyProperty TargetNameInDockedModeProperty = DependencyProperty.RegisterAttached("TargetNameInDockedMode", typeof(string), typeof(DockingManager));
        public static readonly DependencyProperty SideInDockedModeProperty = DependencyProperty.RegisterAttached("SideInDockedMode", typeof(DockSide), typeof(DockingManager));
        public static readonly DependencyProperty StateProperty = DependencyProperty.RegisterAttached("State", typeof(DockState), typeof(DockingManager));
        public static readonly DependencyProperty DesiredWidthInFloatingModeProperty = DependencyProperty.RegisterAttached("DesiredWidthInFloatingMode", typeof(double), typeof(DockingManager));
        public static readonly DependencyProperty DesiredHeightInFloatingModeProperty = DependencyProperty.RegisterAttached("DesiredHeightInFloatingMode", typeof(double), typeof(DockingManager));
        public static readonly DependencyProperty DesiredClientHeightInFloatModeProperty = DependencyProperty.RegisterAttached("DesiredClientHeightInFloatMode", typeof(double), typeof(DockingManager));
        public static readonly DependencyProperty DesiredWidthInDockedModeProperty = DependencyProperty.RegisterAttached("DesiredWidthInDockedMode", typeof(double), typeof(DockingManager));
        public static readonly DependencyProperty ZorderInFloatModeProperty = DependencyProperty.RegisterAttached("ZorderInFloatMode", typeof(int), typeof(DockingManager));
        public static readonly DependencyProperty EnableInteropCompatibilityProperty = DependencyProperty.RegisterAttached("EnableInteropCompatibility", typeof(bool), typeof(DockingManager));
        public static readonly DependencyProperty FloatingWindowRectProperty = DependencyProperty.RegisterAttached("FloatingWindowRect", typeof(Rect), typeof(DockingManager));
        public static readonly DependencyProperty CanFloatMaximizeProperty = DependencyProperty.RegisterAttached("CanFloatMaximize", typeof(bool), typeof(DockingManager));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.RegisterAttached("Header", typeof(object), typeof(DockingManager));

        public ObservableCollection<FrameworkElement> Children { get; } = new ObservableCollection<FrameworkElement>();

        /// <summary>
        /// Raised before a window changes its dock state, for instance when the user closes it.
        /// </summary>
        public event DockStateChangingEventHandler DockStateChanging;

        public static void SetDockAbility(DependencyObject element, DockAbility value) => element.SetValue(DockAbilityProperty, value);

        public static void SetTargetNameInDockedMode(DependencyObject element, string value) => element.SetValue(TargetNameInDockedModeProperty, value);

        public static void SetSideInDockedMode(DependencyObject element, DockSide value) => element.SetValue(SideInDockedModeProperty, value);

        /// <summary>
        /// Here the state is only stored, so LoadDockState changes stored values alone;
        /// Syncfusion's DockingManager also moves the window to that state, docking, floating or
        /// hiding it.
        /// </summary>
        public static void SetState(DependencyObject element, DockState value) => element.SetValue(StateProperty, value);

        public static DockState GetState(DependencyObject element) => (DockState)element.GetValue(StateProperty);

        public static void SetDesiredWidthInFloatingMode(DependencyObject element, double value) => element.SetValue(DesiredWidthInFloatingModeProperty, value);

        public static void SetDesiredHeightInFloatingMode(DependencyObject element, double value) => element.SetValue(DesiredHeightInFloatingModeProperty, value);

        public static void SetDesiredClientHeightInFloatMode(DependencyObject element, double value) => element.SetValue(DesiredClientHeightInFloatModeProperty, value);

        public static void SetDesiredWidthInDockedMode(DependencyObject element, double value) => element.SetValue(DesiredWidthInDockedModeProperty, value);

        public static void SetZorderInFloatMode(DependencyObject element, int value) => element.SetValue(ZorderInFloatModeProperty, value);

        public static void SetEnableInteropCompatibility(DependencyObject element, bool value) => element.SetValue(EnableInteropCompatibilityProperty, value);

        public static void SetFloatingWindowRect(DependencyObject element, Rect value) => element.SetValue(FloatingWindowRectProperty, value);

        public static void SetCanFloatMaximize(DependencyObject element, bool value) => element.SetValue(CanFloatMaximizeProperty, value);

        public static void SetHeader(DependencyObject element, object value) => element.SetValue(HeaderProperty, value);

        /// <summary>
        /// Brings the tab of the given window to the front; a plain stand-in shows no tabs.
        /// </summary>
        public static void SelectTab(FrameworkElement element)
        {
        }

        /// <summary>
        /// Brings the named window to the front; a plain stand-in shows no windows.
        /// </summary>
        public void ActivateWindow(string name)
        {
        }

        public void SaveDockState(XmlWriter writer)
        {
            writer.WriteStartElement("DockState");
            foreach (var child in Children)
            {
                writer.WriteStartElement("Window");
                writer.WriteAttributeString("Name", child.Name);
                writer.WriteAttributeString("State", GetState(child).ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public void LoadDockState(XmlReader reader)
        {
            while (reader.ReadToFollowing("Window"))
            {
                var child = Children.FirstOrDefault(c => c.Name == reader.GetAttribute("Name"));
                if (child != null)
                    SetState(child, (DockState)System.Enum.Parse(typeof(DockState), reader.GetAttribute("State")));
            }
        }
    }
}
