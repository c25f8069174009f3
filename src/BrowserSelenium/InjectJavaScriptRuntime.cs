/*
 * Runs JavaScript in a named browser session and can save the returned value as a dataset. The
 * script is either the expanded Script text or the contents of a file. In both cases it is stored
 * back into the binder's Script, which the injection then reads. Internet Explorer sessions and
 * invalid sessions are rejected before the script runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveNex.Plugins.Dissection.Binders.BrowserSelenium;
using BelveNex.Plugins.Dissection.Shelob.Adapters;
using BelveNex.Plugins.Dissection.Shelob.Adapters.Selenium;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using R = BelveNex.Resources.Plugins.Web.R;

namespace BelveNex.Plugins.Dissection.Runtime.Activities.BrowserSelenium;

[ActivityRuntime(Executes = typeof(Dissection.Activities.BrowserSelenium.InjectJavaScriptActivity))]
public class InjectJavaScriptRuntime : ActivityRuntime
{
	#region implemented abstract members of ActivityRuntime

	protected override void ExecuteStep(ExecuteArgs args)
	{
		var activityBinder = (InjectJavaScriptBinder) args.Binder;
		var sessionName = ExpandBelveNexString(activityBinder.SessionName);
		var script = ExpandBelveNexString(activityBinder.Script);
		var scriptFile = ExpandBelveNexString(activityBinder.Filename);

		Progress = 25;

		// An unknown ScriptType value throws ArgumentOutOfRangeException instead of going on with
		// no script.
		switch (activityBinder.ScriptType)
		{
			case ScriptType.String:
				if (string.IsNullOrWhiteSpace(script))
				{
					throw new ActivityException(BrowserError.NoScriptFileSelected, R.ErrorBrowserNoScriptFileSelected);
				}

				activityBinder.Script = script;
				break;
			case ScriptType.File:
				if (string.IsNullOrWhiteSpace(scriptFile))
				{
					throw new ActivityException(BrowserError.NoScriptFileSelected, R.ErrorBrowserNoScriptFileSelected);
				}

				try
				{
					activityBinder.Script = File.ReadAllText(scriptFile);
				}
				catch
				{
					// The read failure is raised through Muffle, so whether the step stops here
					// depends on Muffle; if it continues, no script is injected.
					Muffle(() =>
					{
						throw new ActivityException(BrowserError.FileNotFound, string.Format(R.InjectJavaScriptFileNotFound, scriptFile));
					});
					return;
				}

				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

		var adapter = (BrowserAdapter) GetSession(sessionName);
		// The IE check runs before the validity check, so an IE session is reported as unsupported
		// even when it is also closed.
		if (adapter is IeAdapter)
		{
			throw new ActivityException(BrowserError.IENotSupported, R.ErrorIENotSupported);
		}

		if (!adapter.IsValid)
		{
			throw new ActivityException(BrowserError.ElementAccessFail, R.ErrorBrowserClosed_f, sessionName);
		}

		Log(R.ActivityRunningBrowserInjectingJavaScript);

		Progress = 50;

		ThreadExecution.Execute(() =>
		{
			var result = ((SeleniumAdapter) adapter).InjectJavaScript(activityBinder.Script);
			// No dataset is made when the result is null or no dataset name is given. A dictionary
			// result gives one column per key and one row of its values. An exception result gives
			// an Error column holding its message. Any other result gives a Result column holding
			// its ToString text, so 42 becomes "42".
			if (result != null && !string.IsNullOrWhiteSpace(activityBinder.ResultDataset))
			{
				DataSet ds = null;
				if (result is IDictionary)
				{
					var d = result as Dictionary<string, object>;
					var colNames = d.Keys.ToArray();
					var colValues = d.Values.ToArray();
					ds = new DataSet(colNames);
					Muffle(() => ds.Rows.Add(ds.CreateRow(colValues)));
				}
				else if (result is Exception exception)
				{
					ds = new DataSet(new[] {"Error"});
					Muffle(() => ds.Rows.Add(ds.CreateRow(exception.Message)));
				}
				else
				{
					ds = new DataSet(new[] {"Result"});
					Muffle(() => ds.Rows.Add(ds.CreateRow(result.ToString())));
				}

				CreateDataset(activityBinder.ResultDataset, ds);
			}
		}, this);

		Progress = 100;
	}

	#endregion
}
