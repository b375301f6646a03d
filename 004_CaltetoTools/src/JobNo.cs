/*
 * Parses job numbers into one of three forms and renders them for display, database keys, sorting
 * and regex search. The year form is a two-digit year, an optional dash, a three-digit number and
 * an optional X extra; otherwise the job is a bare one- to four-digit number, and text with no
 * digit is kept verbatim as unformatted. The properties and string methods branch in the same
 * order: unformatted text, then the bare number, then the year form. Equals and CompareTo accept a
 * JobNo or a string, and parse the string first.
 */
using System;
using System.Text.RegularExpressions;

namespace Calteto.Tools;

public class JobNo : IComparable
{
    /// <summary>
    /// The pattern is unanchored, so the first match anywhere in the text is used and the rest is
    /// ignored. The year form is tried first, so "12345" reads as year 12, number 345, while "1234"
    /// fails it (only two digits follow the year) and becomes the bare number 1234.
    /// </summary>
    private static readonly string jobRegex = @"((?<year>\d\d)-?(?<number>\d\d\d)([xX](?<extra>\d+))?)|(?<four>\d\d?\d?\d?)";
    private static readonly string strRegex = "";
    private static Regex jobrx = new Regex(jobRegex);
    private static Regex jobstringRx = new Regex(strRegex);

    /// <summary>
    /// Set only for input with no digit; _job then keeps the raw text, which most formatters return
    /// unchanged.
    /// </summary>
    private bool unformatted = false;
    private string _jobstring = string.Empty;
    private string _job;
    private int _jobyear;
    private int _jobno;
    private int _extra;
    private bool _4numberJob;

    private JobNo() { }

    /// <summary>
    /// parse returns null only for null, so any other string is compared as a parsed job.
    /// Unformatted jobs equal only unformatted jobs with the same text, and two bare-number jobs
    /// compare their numbers alone. All other pairs compare year, number and extra, so "00-123"
    /// equals "123", because the bare form has year 0 and extra 0.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is string)
        {
            var job = parse(obj as string);
            if (job != null)
                return Equals(job);
        }

        if (obj is JobNo)
        {
            var j = (JobNo)obj;
            if (j.unformatted || unformatted)
                return j.unformatted && unformatted && j._job == _job;
            if (j._4numberJob && _4numberJob)
                return j._jobno == _jobno;

            return j._jobyear == _jobyear && j._jobno == _jobno && j._extra == _extra;
        }

        return false;
    }

    /// <summary>
    /// True whenever the text holds at least one digit, since the bare-number alternative matches a
    /// single digit anywhere.
    /// </summary>
    public static bool IsValid(string job)
    {
        if (job == null) return false;
        return jobrx.IsMatch(job);
    }

    public static JobNo parse(string job)
    {
        if (job == null)
            return null;

        if (!IsValid(job))
            return new JobNo { _job = job, unformatted = true };

        var match = jobrx.Match(job);
        var j = new JobNo();
        var groups = match.Groups;

        var fourg = groups["four"];
        var yearg = groups["year"];
        var numberg = groups["number"];

        if (fourg.Success)
        {
            j._jobno = int.Parse(groups["four"].Value);
            j._4numberJob = true;
        }
        else if (yearg.Success && numberg.Success)
        {
            j._jobyear = int.Parse(groups["year"].Value);
            j._jobno = int.Parse(groups["number"].Value);
            var extrag = groups["extra"];
            if (extrag.Success)
                j._extra = int.Parse(extrag.Value);
        }
        else
            j._jobstring = job;

        return j;
    }

    /// <summary>
    /// This is the job that will be used in a database
    /// </summary>
    public string dbJob
    {
        // Year-form jobs render as the two-digit year, a dash and the number padded to three
        // digits, so year 23 and number 45 give "23-045". A year of 0 becomes the current year
        // minus 2000, and the extra is left out.
        get
        {
            if (unformatted) return _job;
            if (_4numberJob) return $"{_jobno}";
            if (_jobno == 0) return _jobstring;
            return $"{(_jobyear == 0 ? DateTime.Now.Year - 2000 : _jobyear):00}-{_jobno:00#}";
        }
    }

    public Regex RegexJob => new Regex(RegexJobString);

    public string RegexJobString
    {
        get
        {
            if (unformatted) return _job;
            if (_4numberJob) return $"{_jobno:####}";
            if (_jobno == 0) return _jobstring;
            // Matches the job with or without the dash, e.g. "23(-?)045"; unformatted text is
            // returned as the pattern itself.
            return $"{(_jobyear == 0 ? DateTime.Now.Year - 2000 : _jobyear):00}(-?){_jobno:00#}";
        }
    }

    public Regex RegexFullJob => new Regex(RegexFullJobString);

    public string RegexFullJobString
    {
        get
        {
            if (unformatted) return _job;
            if (_4numberJob) return $"{_jobno:####}";
            if (_jobno == 0) return string.Empty;
            if (_extra == 0) return RegexJobString;
            // With extra 2 this gives "23(-?)045[Xx*]2", which accepts X, x or * before the extra.
            return $"{(_jobyear == 0 ? DateTime.Now.Year - 2000 : _jobyear):00}(-?){_jobno:00#}[Xx*]{_extra}";
        }
    }

    public Regex RegexExtra => new Regex(RegexExtraString);

    /// <summary>Get RegEx for Extra</summary>
    public string RegexExtraString
    {
        get
        {
            if (_extra == 0 || _4numberJob || unformatted) return string.Empty;
            return $"[Xx*]?{_extra}";
        }
    }

    // Get a string value with the format 00-### where 00 is year and ### is number
    public string JobString
    {
        get
        {
            if (unformatted) return _job;
            if (_4numberJob) return $"{_jobno}";
            if (_jobno == 0) return _jobstring;
            return $"{(_jobyear == 0 ? DateTime.Now.Year - 2000 : _jobyear):00}-{_jobno:00#}";
        }
    }

    /// <summary>Gets just the extra from X(extra).</summary>
    public string dbExtra
    {
        get
        {
            return _extra > 0 ? $"X{_extra}" : string.Empty;
        }
    }

    /// <summary>
    /// Unlike dbJob, a year of 0 is not replaced here, so such a job falls through to _jobstring.
    /// </summary>
    public override string ToString()
    {
        // Output it as it came in
        if (unformatted) return _job;

        // Output FourNumberJob
        if (_4numberJob && _jobno > 0) return $"{_jobno:#}";

        // Output FiveNumberJob
        if (_extra > 0 && _jobyear > 0 && _jobno > 0)
            return $"{_jobyear:0#}-{_jobno:00#}X{_extra:#}";

        // Output ThreeNumberJob
        if (_jobno > 0 && _jobyear > 0)
            return $"{_jobyear:0#}-{_jobno:00#}";

        return _jobstring;
    }

    /// <summary>
    /// Same as ToString but without the extra: "23-045X2" gives "23-045".
    /// </summary>
    public string ToJobString()
    {
        // Output it as it came in
        if (unformatted) return _job;

        // Output FourNumberJob
        if (_4numberJob && _jobno > 0) return $"{_jobno:#}";

        // Output ThreeNumberJob
        if (_jobno > 0 && _jobyear > 0)
            return $"{_jobyear:0#}-{_jobno:00#}";

        return _jobstring;
    }

    /// <summary>
    /// A string is parsed and compared as a job; null or any other type returns -1. Two unformatted
    /// jobs compare ordinally by text. Otherwise the order is year, then number, then extra, so
    /// bare-number jobs (year 0) sort before every year-form job with a nonzero year.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is string)
        {
            var j = parse((string)obj);
            if (j != null)
                return CompareTo(j);
        }
        else if (obj is JobNo)
        {
            var j = (JobNo)obj;
            if (unformatted && j.unformatted)
                return string.CompareOrdinal(_job, j._job);
            var y = _jobyear.CompareTo(j._jobyear);
            if (y == 0)
            {
                var n = _jobno.CompareTo(j._jobno);
                return n == 0 ? _extra.CompareTo(j._extra) : n;
            }

            return y;
        }

        return -1;
    }

    /// <summary>
    /// Bare numbers are padded to four digits and extras to three: 45 gives "0045", and year 23,
    /// number 45, extra 2 give "23-045X002".
    /// </summary>
    public string ToSortableString()
    {
        // Output FourNumberJob
        if (_4numberJob && _jobno > 0) return $"{_jobno:000#}";

        // Output FiveNumberJob
        if (_extra > 0 && _jobyear > 0 && _jobno > 0)
            return $"{_jobyear:0#}-{_jobno:00#}X{_extra:00#}";

        // Output ThreeNumberJob
        if (_jobno > 0 && _jobyear > 0)
            return $"{_jobyear:0#}-{_jobno:00#}";

        return _jobstring;
    }
}
