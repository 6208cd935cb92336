/*
 * Each test builds a World, sometimes with a delegate that rewrites JSON keys such as position,
 * callLog, permissions or geocoderService, and usually registers it. It then drives screens with
 * text commands and checks the printed screen for the German messages and row counts of the
 * fallback and error branches.
 */
using Newtonsoft.Json.Linq;

namespace WelriVo.Tests;

// Branches the jobs rest on, driven through the stand-in phone.
public class BranchTests
{
    [Fact]
    public void RefusedPermissionsShowThePermissionError()
    {
        // With no user grants and granted: false the search is refused, so the permission dialog
        // appears and the contact list stays at zero rows.
        using var world = new World(d => d["permissions"]["userGrants"] = new JArray(), granted: false);
        var search = world.Run("click buttonContactCallSearch");
        Assert.Contains("-- dialog: Fehlende Berechtigung", search);
        Assert.Contains("contactlist: 0 rows", search);
    }

    [Fact]
    public void DistanceThatIsNotAWholeNumberFallsBackTo1000Metres()
    {
        using var world = new World().Registered();
        Assert.Contains("[4] Elektro Mayer OG", world.Run("nav contactGps", "type editDistance 3000", "click cmdGpsContactSearch"));
        // 2.5 is not taken as a radius: the field is emptied and the search narrows again, so
        // Elektro Mayer, reached at 3000 m, drops out while Café Sonne stays.
        var fallback = world.Run("type editDistance 2.5", "click cmdGpsContactSearch");
        Assert.Contains("editDistance: []", fallback);
        Assert.Contains("[3] Café Sonne KG", fallback);
        Assert.DoesNotContain("Elektro Mayer", fallback);
    }

    [Fact]
    public void WithoutAFixTheLastKnownPositionIsUsedAndMarked()
    {
        // Only the current fix is removed, so the last known position is resolved to an address
        // and marked as such on an indented second line.
        using var world = new World(d => d["position"] = null).Registered();
        var near = world.Run("nav contactGps");
        Assert.Contains("Mariahilfer Straße 12, 1070 Wien, Österreich\n    (zuletzt bekannter Standort)", near);
        Assert.Contains("[1] Bäckerei Huber GmbH", near);
    }

    [Fact]
    public void AFailingGeocoderReportsThePositionUnknown()
    {
        // With the geocoder switched off, the error text must replace the loading view rather than
        // show beside it.
        using var world = new World(d => d["geocoderService"] = false).Registered();
        var near = world.Run("nav contactGps");
        Assert.Contains("Konnte aktuellen Standort nicht ermitteln.", near);
        Assert.DoesNotContain("textView_Loading", near);
    }

    [Fact]
    public void MissedCallsWithFormattedNumbersAreNamed()
    {
        // Call-log entries 3 and 4 get spaced formats; they must still be matched, and each row
        // prints the number as it was logged.
        using var world = new World(d => { d["callLog"][3]["number"] = "+43 676 2223344"; d["callLog"][4]["number"] = "+43 699 3334455"; }).Registered();
        var calls = world.Run("nav missedCallsList");
        Assert.Contains("[2] Anna Berger | +43 699 3334455", calls);
        Assert.Contains("Bäckerei Huber GmbH | +43 676 2223344", calls);
    }

    [Fact]
    public void WithoutAnyPositionThePositionIsReportedUnknown()
    {
        // With both positions removed there is nothing to search around, so the message shows and
        // the nearby list stays empty.
        using var world = new World(d => { d["position"] = null; d["lastKnownPosition"] = null; }).Registered();
        var near = world.Run("nav contactGps");
        Assert.Contains("Konnte aktuellen Standort nicht ermitteln.", near);
        Assert.Contains("expandableListView_TopList: 0 rows", near);
    }
}
