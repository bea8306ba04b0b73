/*
 * Helpers for WinForms tests. Show hosts a view in a new form sized to fit it and lets the form
 * process its first messages. PumpUntil handles messages until a condition holds or a timeout
 * passes. Get and Call reach private instance fields and methods by name through reflection.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace CalviZo.Tests
{
	/// <summary>
	/// Shows controls in a form under Xvfb, pumps its messages and reaches the views' private parts.
	/// </summary>
	static class Ui
	{
		public static Form Show(Control view)
		{
			Form form = new Form();
			form.ClientSize = view.Size;
			form.Controls.Add(view);
			form.Show();
			Application.DoEvents();
			return form;
		}

		public static void PumpUntil(Func<bool> done, int timeoutMs = 10000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < timeoutMs)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		public static T Get<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		public static object Call(object owner, string name, params object[] args)
		{
			// Parameter types are taken from each argument's runtime type, so every argument must
			// be non-null and match the method's parameters exactly.
			return owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null,
				Array.ConvertAll(args, a => a.GetType()), null).Invoke(owner, args);
		}
	}
}
