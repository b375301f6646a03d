/*
 * Loads computer version records from the service into an observable list that the view binds to,
 * and deletes the records a user picks after asking for confirmation. The public constructor
 * starts loading at once. The protected constructor lets a caller skip that and fill the list
 * later through ReplaceVersions. DeleteSelectedAsync drops nulls and duplicates, builds its
 * confirmation text with DeleteConfirmation and DescribeComputer, and asks either the supplied
 * callback or DialogService. It then deletes rows one by one and removes only the successful ones
 * from Versions.
 */
using Cards.Documents;
using Cards.Micro;
using Calteto.Repository;
using Cards.Services;
using DorriRio.Shell;
using System.Collections;
using System.Collections.ObjectModel;

namespace DorriRio;

public class ComputerVersionViewModel : CardsViewModelBase
{
    ComputerVersionService _service;
    public ComputerVersionViewModel(ComputerVersionService service,ILocator loc):this(service,loc,true)
    {
    }

    /// <summary>
    /// ReplaceVersions swaps in a new collection instead of clearing this one, so bindings pick it
    /// up only through the "Versions" change notice. DeleteSelectedAsync removes items from
    /// whichever instance is current.
    /// </summary>
    ObservableCollection<ComputerVersion> _versions = new ObservableCollection<ComputerVersion>();
    protected ComputerVersionViewModel(ComputerVersionService service,ILocator loc,bool load) : base(loc)
    {
        _service=service;
        // The returned task is not awaited, so Versions starts empty and fills in when the service
        // replies.
        if(load)
            LoadVersions();
    }
    async Task LoadVersions()
    {
        IEnumerable<ComputerVersion> versions=await _service.GetVersions();
        // If the service returns null, the list becomes empty rather than null.
        ReplaceVersions(versions ?? Array.Empty<ComputerVersion>());
        
    }

    protected void ReplaceVersions(IEnumerable<ComputerVersion> versions)
    {
        _versions=new ObservableCollection<Cards.Documents.ComputerVersion>(versions ?? Array.Empty<ComputerVersion>());
        RaisePropertyChanged("Versions");
    }
    
    public override string DisplayName { get { return "Computer Version"; } }

    /// <summary>
    /// Queries the service again on each call and leaves Versions unchanged.
    /// </summary>
    public async Task<IEnumerable<ComputerVersion>> GetVersions()
    {
        return await _service.GetVersions();
    }

    public ObservableCollection<ComputerVersion> Versions
    {
        get
        {
            return _versions;
        }
    }

    /// <summary>
    /// Null entries are skipped. With zero non-null versions the result is "". With one it is
    /// "Delete PC1 (ann)?". With two or more it is a heading, a blank line, then one description
    /// per line.
    /// </summary>
    public static string DeleteConfirmation(IReadOnlyList<ComputerVersion> versions)
    {
        var lines=(versions ?? Array.Empty<ComputerVersion>())
            .Where(version => version is not null)
            .Select(DescribeComputer)
            .ToList();

        if(lines.Count == 0)
        {
            return "";
        }

        if(lines.Count == 1)
        {
            return "Delete " + lines[0] + "?";
        }

        return "Delete these computers?" + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, lines);
    }

    public static string DescribeComputer(ComputerVersion version)
    {
        if(version is null)
        {
            return "this computer";
        }

        // The name falls back from the trimmed Computer to the untrimmed Id, and then to "this
        // computer". For example, Computer " PC1 " with userName " ann " gives "PC1 (ann)".
        string computer=string.IsNullOrWhiteSpace(version.Computer) ? version.Id : version.Computer.Trim();
        if(string.IsNullOrWhiteSpace(computer))
        {
            computer="this computer";
        }

        if(string.IsNullOrWhiteSpace(version.userName))
        {
            return computer;
        }

        return computer + " (" + version.userName.Trim() + ")";
    }

    public async Task<ComputerVersionDeleteResult> DeleteSelectedAsync(IEnumerable<ComputerVersion> selected,Func<string,bool>? confirm=null)
    {
        // Distinct uses ComputerVersion's default equality, so a row selected twice is deleted
        // once.
        var rows=(selected ?? Array.Empty<ComputerVersion>())
            .Where(version => version is not null)
            .Distinct()
            .ToList();
        if(rows.Count == 0)
        {
            return ComputerVersionDeleteResult.NothingSelected();
        }

        string message=DeleteConfirmation(rows);
        // A confirm callback lets a caller decide without showing DialogService's prompt. It
        // receives the same message the dialog would show.
        bool shouldDelete=confirm is null
            ? DialogService.Ask(message)
            : confirm(message);
        if(!shouldDelete)
        {
            return ComputerVersionDeleteResult.WasCancelled(message);
        }

        int deleted=0;
        int failed=0;
        // Rows are deleted in sequence. A false result counts as a failure and the loop goes on,
        // but an exception from DeleteVersion stops it and leaves earlier removals in place.
        foreach(ComputerVersion version in rows)
        {
            if(await _service.DeleteVersion(version))
            {
                // Only rows the service confirms as deleted leave the list, so failed ones stay
                // visible.
                _versions.Remove(version);
                deleted++;
            }
            else
            {
                failed++;
            }
        }

        return new ComputerVersionDeleteResult(deleted, failed, false, false, message);
    }

}
