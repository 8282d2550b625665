using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;

namespace WindowsFormsControlLibrary1
{
    public partial class TextBlockWithGrid : UserControl
    {
        public System.Windows.Size BoxSize;

        public TextBlockWithGrid()
        {
            InitializeComponent();

            // Bindings in the markup resolve against this control. The auto-properties raise no
            // change notification, so bound values do not refresh on their own.
            DataContext = this;

        }

        #region #TextColorString1
        /// <summary>
        /// Set or get the TextColorString1 
        /// </summary>
        public Color TextColorString1 { get; set; }
        #endregion //TextColorString1

        #region #TextColorString2
        /// <summary>
        /// Set or get the TextColorString2 
        /// </summary>
        public Color TextColorString2 { get; set; }
        #endregion //TextColorString2

        #region #TextColorString3
        /// <summary>
        /// Set or get the TextColorString3 
        /// </summary>
        public Color TextColorString3 { get; set; }
        #endregion //TextColorString3

        #region #TextColorString4
        /// <summary>
        /// Set or get the TextColorString4 
        /// </summary>
        public Color TextColorString4 { get; set; }
        #endregion //TextColorString4
      
        #region #String1
        /// <summary>
        /// Set or get the String1 
        /// </summary>
        public String String1 { get; set; }
        #endregion //String1

        #region #String2
        /// <summary>
        /// Set or get the String2 
        /// </summary>
        public String String2 { get; set; }
        #endregion //String2

        #region #String3
        /// <summary>
        /// Set or get the String3 
        /// </summary>         
        public String String3 { get; set; }
        
        #endregion //String3

        #region #String4
        /// <summary>
        /// Set or get the String4 
        /// </summary>
        public String String4 { get; set; }
        #endregion //String4

        /// <summary>
        /// Returns the element's natural size in device pixels. Example: at 144 DPI the matrix
        /// scales by 1.5, so 100 × 20 units become 150 × 30 pixels.
        /// </summary>
        public Size GetElementPixelSize(System.Windows.UIElement element)
        {
            Matrix transformToDevice;
            // Null while the element is not connected to a window, such as before the form is
            // shown.
            var source = PresentationSource.FromVisual(element);

            // Without a source, a temporary window handle supplies the system DPI matrix and is
            // disposed right after.
            if (source != null)
                transformToDevice = source.CompositionTarget.TransformToDevice;
            else
                using (var source2 = new HwndSource(new HwndSourceParameters()))
                    transformToDevice = source2.CompositionTarget.TransformToDevice;

            // Measure returns DesiredSize if it was already measured. 
            if (element.DesiredSize == new Size())
                element.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));

            // Infinite measure space means no wrapping, so long text gives a wide single-line
            // size. Empty text keeps DesiredSize at zero and is re-measured on every call.
            return (Size)transformToDevice.Transform((Vector)element.DesiredSize); // transform DPI units to pixel units
        }
    }

}
