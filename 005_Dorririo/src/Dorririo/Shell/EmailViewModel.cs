/*
 * Holds the fields of an e-mail being composed, wraps an HTML fragment into a full page for the
 * body, and shows itself in a dialog. Sending splits the recipient lists and hands everything to
 * EmailGraphService. It then confirms the dialog, runs the AfterSend callback and closes. The
 * dialog field stays null until Show runs, so before that Cancel and the confirm step in SendAsync
 * do nothing.
 */
using Cards.Services;
using System.Text;
using Calteto.Repository;

namespace DorriRio.Shell;

/// <summary>
/// View model for composing and sending an HTML e-mail.
/// </summary>
public class EmailViewModel : CardsViewModelBase
{
    /// <summary>
    /// Optional callback, run once a send has completed and the dialog has been confirmed.
    /// </summary>
    private Action? _afterSend;
    private string _body = null!;
    /// <summary>
    /// Set by Show; Cancel and SendAsync reach the dialog through it.
    /// </summary>
    private DialogViewModel? dialog;

    public EmailViewModel(EmailGraphService service, ILocator loc) : base(loc)
    {
        _emailService = service;
        SetDisplayName("EMAIL MESSAGE");
        _isReadOnly = false;
    }

    public bool IsReadOnly
    {
        get => _isReadOnly;
        set => Set(ref _isReadOnly, value);
    }

    public Action? AfterSend
    {
        get => _afterSend;
        set => Set(ref _afterSend, value);
    }

    public void SetHtml(string html)
    {
        // The fragment goes inside a single NormalWeb paragraph of a full UTF-8 page; the CSS
        // braces are doubled because the string is interpolated.
        string body = $@"<!DOCTYPE html>
                <html xmlns=""http://www.w3.org/1999/xhtml"">
                    <head>
                        <meta http-equiv = ""Content-Type"" content = ""text/html; charset=utf-8""/>
                        <title> Untitled </title>
                        <style type = ""text/css""> 
                            p {{ margin-top: 0px; margin-bottom: 0px; line-height: 1.15; }}
                            body {{ font-family: 'Times New Roman'; font-style: Normal; font-weight: normal; font-size: 16px; color: #000000; }} 
                            .NormalWeb {{margin-top: 6.66px;margin-bottom: 6.66px;border-collapse: collapse; font-size: 16px}} 

                        </style>
                    </head>
                    <body>
                        <p class=""NormalWeb"">{html}</p>
                    </body>
                </html>";
        Body = body;
    }

    public string Body
    {
        get => _body;
        set => Set(ref _body, value);
    }

    public string EmailFrom
    {
        get => _emailFrom;
        set => Set(ref _emailFrom, value);
    }

    public string EmailTo
    {
        get => _emailTo;
        set => Set(ref _emailTo, value);
    }

    public string EmailCC
    {
        get => _emailCC;
        set => Set(ref _emailCC, value);
    }

    public string Subject
    {
        get => _subject;
        set => Set(ref _subject, value);
    }

    public void Cancel()
    {
        dialog?.Cancel();
    }

    public void Send()
    {
        Busy(SendAsync);
    }
    public async Task SendAsync()
    {
        // Commit any in-flight edit so the body reflects what the user sees
        CommitCurrentEdit();

        // Commas, spaces and semicolons all separate addresses and empty pieces are dropped, so
        // "a, b;;c" yields three recipients.
        string[] tosplit = EmailTo.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
        string[] ccsplit = EmailCC.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);

        // If the service call throws, the steps below are skipped: the dialog is not confirmed and
        // AfterSend does not run.
        await _emailService.SendHtmlEmail(Subject, Body ?? string.Empty, tosplit, ccsplit);

        dialog?.Ok();
        AfterSend?.Invoke();
        // Closing comes last, after the dialog and the callback have been handled.
        CloseNow(true);
    }

    public event Action? Closed;

    private string _emailCC = string.Empty!;

    private string _emailFrom = string.Empty!;

    private string _emailTo = string.Empty!;

    private bool _isReadOnly;
    private Cards.Services.EmailGraphService _emailService;
    private string _subject = string.Empty!;

    /// <summary>
    /// The dialog's ok callback does nothing and no cancel button is requested; the dialog's Closed
    /// event is passed on through this view model's Closed event.
    /// </summary>
    public void Show()
    {
        dialog = DialogViewModel.Create(this,
            (EmailViewModel vm) => { return; },
            false,
            Locator,
            null);
        dialog.Closed += () => { Closed?.Invoke(); };
        dialog.Show();
    }

    private string CopyEmailBody()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendFormat("----- This was sent to {0} -----", EmailTo);
        stringBuilder.AppendLine();
        stringBuilder.AppendLine();
        stringBuilder.Append(Body);
        return stringBuilder.ToString();
    }


}
