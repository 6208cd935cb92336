namespace WelriVo.Tests;

// The caller's details over the ringing screen, and its two sliders.
public class IncomingCallTests
{
    [Fact]
    public void KnownCallerIsShownOverTheRingingScreenAndASecondCallRefillsIt()
    {
        using var world = new World().Registered();
        var company = world.Run("ring +4315231234");
        Assert.Contains("== overlay ==\nbigText: Bäckerei Huber GmbH\nadresse: Mariahilfer Straße 10\nadresse2: 1070 Wien\nadresse3: Österreich (A)\nnotes: Neue Filiale ab März", company);

        var person = world.Run("idle", "ring +436993334455");
        Assert.Contains("bigText: Café Sonne KG\nansprechpartnerText: Anna Berger", person);
        Assert.Contains("notesHeader: Notiz (Stand ", person);
        Assert.Contains("notes: Kaffeemaschine gewartet 2026", person);

        Assert.DoesNotContain("== overlay ==", world.Run("idle", "ring +436509876543"));
        // Two known callers give two notes requests; the unknown number adds none.
        Assert.Equal(2, world.Requests["/v5/PhoneList/notes"]);
    }

    [Fact]
    public void AcceptSliderAnswersTheCallAndDenySliderOnlyHidesTheWindow()
    {
        using var world = new World().Registered();
        world.Run("ring +4315231234");
        // Half a second passes before sliding; a slide of 250 must leave the overlay up and must
        // not report CalledFromWrongThread.
        Thread.Sleep(600);
        var blinking = world.Run("slide imageSlider 250");
        Assert.Contains("== overlay ==", blinking);
        Assert.DoesNotContain("CalledFromWrongThread", blinking);
        var accepted = world.Run("slide imageSlider 400");
        Assert.Contains("> answer call +4315231234", accepted);
        Assert.DoesNotContain("== overlay ==", accepted);

        // Each further ring starts after idle, so it opens a new overlay for the deny and off-hook
        // cases.
        world.Run("idle", "ring +4315231234");
        var denied = world.Run("slide imageSliderDeny 400");
        Assert.DoesNotContain("> answer call", denied);
        Assert.DoesNotContain("== overlay ==", denied);

        world.Run("idle", "ring +4315231234");
        Assert.DoesNotContain("== overlay ==", world.Run("offhook"));
    }
}
