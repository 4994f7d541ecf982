/*
 * Helpers for tests that run on the form's thread. Run starts a timer before the action, so a
 * modal message box opened by the action is closed from inside its own loop, and its text is read
 * from the box's non-public msgbox_text field. It then pumps messages for about 100 ms. Tests run
 * one at a time because they share the UI thread, Application.OpenForms and the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TapsRunTime.Tests
{
    /// <summary>
    /// Runs an action on the form's thread, closes each message box it raises and returns the
    /// boxes' texts, then lets the message loop run so posted work completes.
    /// </summary>
    internal static class Ui
    {
        public static List<string> Run(Action action)
        {
            var texts = new List<string>();

            // Ticks only fire while a message loop runs: inside a modal box during the action, or
            // during DoEvents afterwards.
            using (var timer = new System.Windows.Forms.Timer { Interval = 20 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList takes a copy, because closing a box changes OpenForms during the
                    // loop.
                    foreach (Form box in Application.OpenForms.Cast<Form>()
                        .Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        texts.Add((string)box.GetType()
                            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)
                            .GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();

                action();

                // Ten passes with 10 ms sleeps give posted work, such as a page completion, time
                // to run before the timer is disposed.
                for (int i = 0; i < 10; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }

            return texts;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // The search is recursive, and Single throws when the name is missing or matches more
            // than one control.
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static void AssertStatus(Form form, string status, string session)
        {
            Assert.Equal(status, Find<Label>(form, "lblStatus").Text);
            Assert.Equal(session, Find<Label>(form, "lblSecure").Text);
        }
    }
}
