/*
 * Checks service rules that need no API: the job-number pattern, the report licence check, and two
 * importers that post parts into a repository from RepositoryTests.NewLocator over a fake save
 * service, read back through each part's definition.
 */
using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using DorriRio.Tests.Documents;
using DorriRio.Tests.Repository;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Services;

public class ServiceRulesTests
{
    [Fact]
    public void Job_numbers_are_two_digits_dash_three_digits_and_an_optional_extra()
    {
        Assert.True(JobTester.IsJob("21-300"));
        // An extra of X and two digits passes, while lowercase x with three digits fails.
        Assert.True(JobTester.IsJob("21-300X04"));
        Assert.False(JobTester.IsJob("21-30"));
        Assert.False(JobTester.IsJob("21_300"));
        Assert.False(JobTester.IsJob("21-300x045"));
        Assert.False(JobTester.IsJob(null!));
    }

    [Fact]
    public void Report_licence_is_missing_or_invalid_unless_a_key_is_configured()
    {
        Assert.Equal(StimulsoftLicenseKeyStatus.Missing, StimulsoftLicenseKey.Inspect(null).Status);
        // A quoted placeholder padded with blanks counts as missing, like null, rather than
        // invalid.
        Assert.Equal(StimulsoftLicenseKeyStatus.Missing, StimulsoftLicenseKey.Inspect(" \"<Stimulsoft license key>\" ").Status);
        var invalid = StimulsoftLicenseKey.Inspect("not-a-key");
        // An unreadable key reports Invalid and yields no key.
        Assert.Equal((StimulsoftLicenseKeyStatus.Invalid, null), (invalid.Status, invalid.Key));

        // A licence covers this build only when signed, for WPF reports, and not expired at build time.
        var built = new DateTime(2026, 6, 1);
        var wpf = new StimulsoftLicensedProduct(built.AddDays(1), true);
        Assert.True(StimulsoftLicenseKey.CoversThisBuild(true, [wpf], built));
        Assert.False(StimulsoftLicenseKey.CoversThisBuild(false, [wpf], built));
        // An expiry equal to the build date fails, so the product must expire strictly after the
        // build.
        Assert.False(StimulsoftLicenseKey.CoversThisBuild(true, [new StimulsoftLicensedProduct(built, true)], built));
        // A later expiry still fails when the product flag is false.
        Assert.False(StimulsoftLicenseKey.CoversThisBuild(true, [new StimulsoftLicensedProduct(built.AddYears(1), false)], built));
    }

    [Fact]
    public void Kiss_details_of_an_assembly_without_its_main_member_line_first_keep_their_quantities()
    {
        var loc = RepositoryTests.NewLocator(new RepositoryTests.FakeSaveService());
        var rep = loc.Repository();
        var extra = new jobExtra { jobId = "job~1" };
        extra.SetNewId();
        var kiss = new KissImporterService();
        // Both detail lines belong to assembly B1 with no main member line before them; the
        // quantities 4 and 2 and the sizes checked below are the values written on each line.
        kiss.Post(kiss.TransformLines(["D,1,0,B1,p1,4,PL,1/2X6,A36,100,,PLATE", "D,1,0,B1,p2,2,PL,1/4X4,A36,50,,PLATE"]), rep, loc, extra);

        // Sorting by mark pairs p1 with 4 and p2 with 2.
        Assert.Equal(new[] { 4, 2 }, rep.Query<part>(p => true).OrderBy(p => p.mark).Select(p => p.quanPer));
        Assert.Equal(new[] { "1/2X6", "1/4X4" }, rep.Query<part>(p => true).OrderBy(p => p.mark).Select(p => p.PartDef(loc).size));
    }

    [Fact]
    public async Task A_part_new_from_a_cards_import_keeps_its_size_grade_and_length_on_its_definition()
    {
        var loc = RepositoryTests.NewLocator(new RepositoryTests.FakeSaveService(), s => s.AddSingleton(EmptyCatalog.Create()));
        var rep = loc.Repository();
        var extra = new jobExtra { jobId = "job~1" };
        extra.SetNewId();
        var cp = new CPart { mark = "p1", quan = 2, profile = "W8x10", grade = "A992", length = "10'" };
        await new CardsImporterService().Post([new CDrawing { number = "1", Assemblies = { new CAssembly { mark = "B1", quan = 1, Parts = { cp } } } }], rep, loc, extra);

        var def = Assert.Single(rep.Query<part>(p => true)).PartDef(loc);
        // The length 10' is stored as 3840, ten times 384, the per-foot scale Length uses in
        // MeasureTests.
        Assert.Equal(("p1", "W8x10", "A992", 3840), (def.mark, def.size, def.grade, def.length));
    }
}
