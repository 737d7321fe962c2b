/*
 * A scrolling panel that hosts upgrader forms as child controls and stacks them from top to bottom
 * with its own layout engine. Add turns each form into an embedded child. The engine places each
 * visible control below the one before it and stretches it to the panel's width unless it sizes
 * itself. If the stack is taller than the panel, it narrows the controls to leave room for the
 * scrollbar.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace PerfectCamUtilityUpgrader
{
    public class PerfectCamUtilityUpgraderList : Panel
    {
        public PerfectCamUtilityUpgraderList()
            : base()
        {
            AutoScroll = true;
        }

        /// <summary>
        /// The new property hides the base one so that its designer default of true matches what
        /// the constructor sets.
        /// </summary>
        [DefaultValue(true)]
        public new bool AutoScroll
        {
            get { return base.AutoScroll; }
            set { base.AutoScroll = value; }
        }

        public override LayoutEngine LayoutEngine
        {
            get { return StackLayout.Instance; }
        }

        public void Add(PerfectCamUtilityUpgrader download)
        {
            // A form can only be added to another control's Controls when it is not top-level.
            // Forms also start hidden, so Visible must be set for the form to appear.
            download.TopLevel = false;
            download.Visible = true;
            Controls.Add(download);
        }

        private class StackLayout : LayoutEngine
        {
            /// <summary>
            /// The engine keeps no state, so one shared instance serves every panel.
            /// </summary>
            internal static readonly StackLayout Instance = new StackLayout();

            /// <summary>
            /// Returning false tells the caller that the parent does not need to lay out again.
            /// </summary>
            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                if (!(container is PerfectCamUtilityUpgraderList panel))
                {
                    return false;
                }

                Rectangle displayRect = panel.DisplayRectangle;
                Point nextControlLocation = displayRect.Location;

                foreach (Control c in panel.Controls)
                {
                    if (c.Visible)
                    {
                        // For example, with margins of 3, a display rectangle at (0,0) and a width
                        // of 200, the first control is placed at (3,3) with width 194. With a
                        // height of 152, the next Y is 3+152+3=158, so the second control lands at
                        // (3,161).
                        nextControlLocation.Offset(c.Margin.Left, c.Margin.Top);

                        c.Location = nextControlLocation;

                        Size preferredSize = c.GetPreferredSize(displayRect.Size);

                        if (!c.AutoSize)
                        {
                            preferredSize.Width = displayRect.Width -
                                c.Margin.Left - c.Margin.Right;
                        }
                        c.Size = preferredSize;

                        // X resets for each control, so left margins apply from the edge and do
                        // not add up across controls.
                        nextControlLocation.X = displayRect.X;
                        nextControlLocation.Y = nextControlLocation.Y +
                            c.Height + c.Margin.Bottom;
                    }
                }

                // If AutoScroll is on and the controls reach below the display,
                // the vertical scrollbar takes up width: the display rectangle
                // is narrowed by it and the control sizes are corrected to fill
                // the remaining width.
                if (panel.AutoScroll && nextControlLocation.Y > displayRect.Height)
                {
                    displayRect.Width -= SystemInformation.VerticalScrollBarWidth;

                    foreach (Control c in panel.Controls)
                    {
                        if (c.Visible)
                        {
                            Size preferredSize = c.GetPreferredSize(displayRect.Size);

                            if (!c.AutoSize)
                            {
                                preferredSize.Width = displayRect.Width -
                                    c.Margin.Left - c.Margin.Right;
                            }
                            c.Size = preferredSize;
                        }
                    }
                }

                return false;
            }
        }
    }
}
