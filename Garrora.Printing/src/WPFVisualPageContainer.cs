using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garrora.Printing
{
    /// <summary>
    /// Visual Page Container is an infinite Scroll Panel that has a Visual Page Report displayed within it. As you scroll around,
    /// the container will keep it centered in the window.
    /// </summary>
    public partial class WPFVisualPageContainer : UserControl
    {


        /// <summary>
        /// Container for the Visual Page Content!  Use the Page Property and PageInfo Properties on the 
        /// Visual Page to provide a view...
        /// </summary>
        public Printing.VisualPage VisualPage => visualPage1;

        public WPFVisualPageContainer()
        {
            InitializeComponent();
        }

        protected override Point ScrollToControl(Control activeControl)
        {
            // Returning the current location prevents the panel from
            // scrolling to the active control when the panel loses and regains focus
            return this.DisplayRectangle.Location;
        }

        protected override void OnResize(EventArgs e)
        {
            var selfWidth = this.Width; 

            // Integer halves center the page; a 1077-wide container and 1091-wide page give Left =
            // 538 - 545 = -7.
            VisualPage.Left = (selfWidth / 2) - (VisualPage.Width / 2);
            // Top is in client coordinates, so subtracting the scroll offset keeps the page 25
            // pixels below the content top; scrolled by 100, Top becomes -75.
            VisualPage.Top = 25 - VerticalScroll.Value;

            base.OnResize(e);
        }

    }
}
