/*
 * The timer is a Windows Forms timer, so it ticks every 100 ms only while the creating thread
 * pumps messages. Tests must therefore run a message loop, or call DoEvents, while boxes are open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PerfectCamUtilityUpgrader.Tests
{
    // Closes each message box as it is shown, through the box's own thread, and counts them.
    internal sealed class MessageBoxCloser : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 100 };
        private readonly HashSet<Form> closed = new HashSet<Form>();

        public MessageBoxCloser()
        {
            timer.Tick += (sender, e) =>
            {
                for (int i = 0; i < Application.OpenForms.Count; i++)
                {
                    Form box = Application.OpenForms[i];
                    // The handle check and closed.Add together close and count a box only once,
                    // however many ticks see it open.
                    if (box.GetType().Name == "MessageBoxForm" && box.IsHandleCreated && closed.Add(box))
                    {
                        // BeginInvoke queues Close on the box's own thread rather than closing it
                        // from the timer's thread.
                        box.BeginInvoke(new Action(box.Close));
                    }
                }
            };
            timer.Start();
        }

        public int Closed => closed.Count;

        public void Dispose() => timer.Dispose();
    }
}
