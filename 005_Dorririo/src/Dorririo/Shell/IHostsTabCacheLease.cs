/*
 * Declares a tab-cache host contract: a release call given a key-in-use predicate, returning an
 * int, and a repository-key check.
 */
namespace DorriRio.Shell;

using System;
using System.Windows.Controls;

using DevExpress.Xpf.Docking;
using Microsoft.AspNetCore.Components.WebView.Wpf;

using DorriRio;
using DorriRio.Blazor;

using CommunityToolkit.Mvvm.Messaging;

using Velopack;

public interface IHostsTabCacheLease
{
	int ReleaseTabCache(Func<string, bool> keyInUse);
	bool UsesRepositoryKey(string key);
}
