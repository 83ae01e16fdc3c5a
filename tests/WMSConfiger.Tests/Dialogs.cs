using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace WMSConfiger.Tests
{
    /// <summary>
    /// Answers the modal windows that the program opens while an action runs: each MessageBox is
    /// recorded and closed; any other new window is handed once to the handler, or, without one,
    /// recorded as "window: title" and closed.
    /// </summary>
    static class Dialogs
    {
        public static List<string> Answer(Action action, Action<Form> handler = null)
        {
            List<string> shown = new List<string>();
            Exception failure = null;
            HashSet<Form> seen = new HashSet<Form>();
            foreach (Form form in Application.OpenForms) seen.Add(form);
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in new ArrayList(Application.OpenForms))
                {
                    if (!form.Visible || !seen.Add(form)) continue;
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        shown.Add(Get<string>(form, "msgbox_text"));
                        form.Close();
                        continue;
                    }
                    // Posted, so that a window the handler opens runs outside this tick.
                    form.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            if (handler != null) handler(form);
                            else shown.Add("window: " + form.Text);
                        }
                        catch (Exception x)
                        {
                            failure = x;
                        }
                        if (handler == null || failure != null) form.Close();
                    }));
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            if (failure != null) throw new Exception("The window's handler failed", failure);
            return shown;
        }

        public static T Get<T>(object o, string field)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, field);
        }
    }
}
