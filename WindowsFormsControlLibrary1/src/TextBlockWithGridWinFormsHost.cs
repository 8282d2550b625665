/*
 * Wraps the WPF TextBlockWithGrid control in an ElementHost so Windows Forms code can place it and
 * set its text and colors. Every property forwards to the hosted control; the four strings and
 * four colors are only stored there and do not change what is shown until UpdateText rebuilds the
 * text block from them. CustSize then reports the text block's measured size in device pixels, so
 * UpdateText should run before reading it when the strings change.
 */
using System;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel;
using System.CodeDom;

namespace WindowsFormsControlLibrary1
{
    [Designer("System.Windows.Forms.Design.ControlDesigner, System.Design")]
    [DesignerSerializer("System.ComponentModel.Design.Serialization.TypeCodeDomSerializer , System.Design", "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design")]
    public class TextBlockWithGridWinFormsHost : 
        System.Windows.Forms.Integration.ElementHost
    {
        /// <summary>
        /// Created with the host and made its Child in the constructor, so the null guards below
        /// fall back only if a subclass sets this field to null.
        /// </summary>
        protected TextBlockWithGrid TextBlockWithGrid = new TextBlockWithGrid();

        public TextBlockWithGridWinFormsHost()
        {
            // Lets the host size itself to the hosted control's preferred size instead of a fixed
            // size.
            AutoSize = true;

            Child = TextBlockWithGrid;
            // Leaves 5 pixels to the right and below when a parent layout honors margins.
            this.Margin = new Padding(0, 0, 5, 5);
        }

        public Size CustSize 
        {
            get
            {
                // Converts the text block's DesiredSize from device-independent units to pixels;
                // for example, at 144 DPI the scale is 1.5, so a desired size of 100 by 20 becomes
                // 150 by 30.
                if (TextBlockWithGrid != null) { return TextBlockWithGrid.GetElementPixelSize(TextBlockWithGrid.textBlock); }
                else { return new Size(); }
            }

            set
            {
                // The getter measures the text block and does not read BoxSize, so a value set
                // here is not what the getter returns.
                if (TextBlockWithGrid != null) { TextBlockWithGrid.BoxSize = value; }
            }
            }

        public String TextValue
        {
            get
            {
                if (TextBlockWithGrid != null) { return TextBlockWithGrid.textBlock.Text; }
                else { return string.Empty; }
            }

            set
            {
                // Setting Text replaces any colored runs built by UpdateText with plain text until
                // UpdateText is called again.
                if (TextBlockWithGrid != null) { TextBlockWithGrid.textBlock.Text = value; }
            }
            }

        public Color TextColorString1 
        {
            get
            {
                // A null control yields default(Color), where every channel, including alpha, is
                // zero.
                if (TextBlockWithGrid != null) { return TextBlockWithGrid.TextColorString1; }
                else { return new Color(); }
            }
            set
            {
                if (TextBlockWithGrid != null) { TextBlockWithGrid.TextColorString1 = value; }
            } }

        public Color TextColorString2
        {
            get
            {
                if (TextBlockWithGrid != null) { return TextBlockWithGrid.TextColorString2; }
                else { return new Color(); }
            }
            set
            {
                if (TextBlockWithGrid != null) { TextBlockWithGrid.TextColorString2 = value; }
            }
        }

        public Color TextColorString3
        {
            get
            {
                if (TextBlockWithGrid != null) { return TextBlockWithGrid.TextColorString3; }
                else { return new Color(); }
            }
            set
            {
                if (TextBlockWithGrid != null) { TextBlockWithGrid.TextColorString3 = value; }
            }
        }

        public Color TextColorString4
        {
            get
            {
                if (TextBlockWithGrid != null) { return TextBlockWithGrid.TextColorString4; }
                else { return new Color(); }
            }
            set
            {
                if (TextBlockWithGrid != null) { TextBlockWithGrid.TextColorString4 = value; }
            }
        }

        public String String1
        {
            get
            {
                if (TextBlockWithGrid != null) { return TextBlockWithGrid.String1; }
                else { return string.Empty; }
            }
            set
            {
                if (TextBlockWithGrid != null) { TextBlockWithGrid.String1 = value; }
            }
        }

        public String String2
        {
            get
            {
                if (TextBlockWithGrid != null) { return TextBlockWithGrid.String2; }
                else { return string.Empty; }
            }
            set
            {
                if (TextBlockWithGrid != null) { TextBlockWithGrid.String2 = value; }
            }
        }

        public String String3
        {
            get
            {
                if (TextBlockWithGrid != null) { return TextBlockWithGrid.String3; }
                else { return string.Empty; }
            }
            set
            {
                if (TextBlockWithGrid != null) { TextBlockWithGrid.String3 = value; }
            }
        }

        public String String4
        {
            get
            {
                if (TextBlockWithGrid != null) { return TextBlockWithGrid.String4; }
                else { return string.Empty; }
            }
            set
            {
                if (TextBlockWithGrid != null) { TextBlockWithGrid.String4 = value; }
            }
        }

        /// <summary>
        /// Builds the visible text as four runs in order, each drawn in its matching color.
        /// </summary>
        public void UpdateText()
        {
            // Clearing first keeps repeated calls from appending duplicate runs.
            this.TextBlockWithGrid.textBlock.Inlines.Clear();

            this.TextBlockWithGrid.textBlock.Inlines.Add(new Run(String1) { Foreground = new SolidColorBrush(TextColorString1) });
            this.TextBlockWithGrid.textBlock.Inlines.Add(new Run(String2) { Foreground = new SolidColorBrush(TextColorString2) });
            this.TextBlockWithGrid.textBlock.Inlines.Add(new Run(String3) { Foreground = new SolidColorBrush(TextColorString3) });
            this.TextBlockWithGrid.textBlock.Inlines.Add(new Run(String4) { Foreground = new SolidColorBrush(TextColorString4) });

            // Forces layout now so DesiredSize is refreshed; GetElementPixelSize only re-measures
            // when DesiredSize is zero, so without this a following CustSize read could report the
            // old size.
            this.TextBlockWithGrid.textBlock.UpdateLayout();        
        }

    }
}
