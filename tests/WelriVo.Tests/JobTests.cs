using Newtonsoft.Json.Linq;

namespace WelriVo.Tests;

// One test a job, driven through the stand-in phone as a user would.
public class JobTests
{
    [Fact]
    public void ContactSearchListsFiltersExpandsAndDials()
    {
        using var world = new World().Registered();
        // An empty search lists all 10 rows, companies and their people together.
        var all = world.Run("nav contactSearch", "click buttonContactCallSearch");
        Assert.Contains("10 Treffer", all);
        Assert.Contains("[6] Tischlerei Wolf e.U.", all);
        // expand 1 shows the first company's contact persons as indented child rows numbered after
        // it.
        Assert.Contains("[2]   Josef Huber | +43 676 2223344", world.Run("expand 1"));

        var byName = world.Run("type editContactNameCallSearch sonne", "click buttonContactCallSearch");
        Assert.Contains("Café Sonne KG", byName);
        Assert.DoesNotContain("Bäckerei", byName);
        Assert.Contains("0 Treffer", world.Run("type editContactNameCallSearch nirgends", "click buttonContactCallSearch"));

        // The name field is cleared by typing nothing; otherwise nirgends would stay as a filter
        // beside the zip 2340, and no row would be left to dial.
        world.Run("type editContactNameCallSearch ", "type editContactZipCallSearch 2340", "click buttonContactCallSearch");
        Assert.Contains("> dial +43 2236 22110", world.Run("row 1 historyCmdContactCall"));
    }

    [Fact]
    public void ContactRowMenuShowsDetailsNavigatesAndRecordsAVisit()
    {
        using var world = new World().Registered();
        world.Run("nav contactSearch", "click buttonContactCallSearch");
        // Each run after the first starts with dialog ok to close the dialog left by the step
        // before; row 1's details show Bäckerei Huber's note and row 3's show Café Sonne's.
        Assert.Contains("Neue Filiale ab März", world.Run("row 1 callDetailRowMenuButton", "menu historyXCallListRowMenu_Details"));
        Assert.Contains("Kaffeemaschine gewartet 2026", world.Run("dialog ok", "row 3 callDetailRowMenuButton", "menu historyXCallListRowMenu_Details"));
        // Row 1 has coordinates and opens the map at that point; row 6's address is not matched
        // exactly, so a warning comes first and ok opens a geo: link.
        Assert.Contains("> map 48.199,16.353", world.Run("dialog ok", "row 1 callDetailRowMenuButton", "menu historyXCallListRowMenu_Navigate"));
        Assert.Contains("Landstraßer Hauptstraße 50, 1030 Wien, Österreich (A) wurde nicht genau gefunden",
            world.Run("row 6 callDetailRowMenuButton", "menu historyXCallListRowMenu_Navigate"));
        Assert.Contains("> open geo:", world.Run("dialog ok"));

        // Starting a visit from the search menu stores a customer contact on the server; reading
        // back KundeId 5001 shows reason search, VertreterId 7 and the phone's latitude.
        world.Run("row 1 callDetailRowMenuButton", "menu historyXCallListRowMenu_Start");
        var visit = CustomerContact.GetCustomerContactByKundeId(5001).GetAwaiter().GetResult();
        Assert.Equal("search", visit.Besuchsgrund);
        Assert.Equal(7, visit.VertreterId);
        Assert.Equal(48.1985, visit.Latitude);
    }

    [Fact]
    public void NavigateWithoutMapsOffersTheInstall()
    {
        // With no installed packages the maps app is missing, so Navigate asks first and ok opens
        // its store page.
        using var world = new World(d => d["installedPackages"] = new JArray()).Registered();
        world.Run("nav contactSearch", "click buttonContactCallSearch", "row 1 callDetailRowMenuButton", "menu historyXCallListRowMenu_Navigate");
        Assert.Contains("> view market://details?id=com.google.android.apps.maps", world.Run("dialog ok"));
    }

    [Fact]
    public void MissedCallsAreNamedAndLeadToDetailsCallBackAndSearch()
    {
        using var world = new World().Registered();
        var calls = world.Run("nav missedCallsList");
        // Four kinds of missed call: unknown, a person, a person at a company (shown as person /
        // company) and a company number.
        Assert.Contains("[1] Unbekannter Anrufer | +436509876543", calls);
        Assert.Contains("[2] Anna Berger | +436993334455", calls);
        Assert.Contains("[3] Josef Huber / Bäckerei Huber GmbH | +436762223344", calls);
        Assert.Contains("[4] Bäckerei Huber GmbH | +4315231234", calls);
        Assert.Contains("! cmdInfo is not on the screen", world.Run("row 1 cmdInfo"));
        Assert.Contains("RZA: 10001", world.Run("row 3 cmdInfo"));
        // Calling back dials the number exactly as logged.
        Assert.Contains("> dial +436509876543", world.Run("dialog ok", "row 1 cmdCall"));

        // The city search from the missed-call screen opens ContactCallActivity with Mödling as
        // filter and a single company row.
        var search = world.Run("type editContactCityCallSearch Mödling", "click buttonContactCallSearch");
        Assert.Contains("ContactCallActivity", search);
        Assert.Contains("[Mödling]", search);
        Assert.Contains("[1] Gasthaus Linde", search);
        Assert.DoesNotContain("[2]", search);
    }

    [Fact]
    public void CustomersNearbyAreListedNearestFirstWithinTheRadius()
    {
        using var world = new World().Registered();
        var near = world.Run("nav contactGps");
        Assert.Contains("Mariahilfer Straße 12, 1070 Wien, Österreich", near);
        // The nearest row carries name, number, address and distance; the 124 m matches the
        // distance checked in RuleTests.
        Assert.Contains("[1] Bäckerei Huber GmbH | +43 1 5231234 | Mariahilfer Straße 10, 1070 Wien, Österreich (A) | 124 m", near);
        Assert.Contains("[3] Café Sonne KG", near);
        Assert.DoesNotContain("Elektro Mayer", near);
        // The default radius leaves Elektro Mayer out; 3000 m reaches it, and at 100 m no one is
        // found and the message names the radius.
        Assert.Contains("[4] Elektro Mayer OG", world.Run("type editDistance 3000", "click cmdGpsContactSearch"));
        Assert.Contains("Im Umkreis von 100 m wurden keine Kunden gefunden.", world.Run("type editDistance 100", "click cmdGpsContactSearch"));
    }

    [Fact]
    public void DiscountsOfAContact()
    {
        using var world = new World().Registered();
        var discounts = world.Run("nav contactSearch", "click buttonContactCallSearch", "row 1 callDetailRowMenuButton", "menu historyXCallListRowMenu_Discounts");
        Assert.Contains("DiscountsActivity", discounts);
        Assert.Contains("Bäckerei Huber GmbH\nMariahilfer Straße 10", discounts.Replace("\n    ", "\n"));
        Assert.Contains("discountsList: 2 rows", discounts);
        // Row 5 has no discounts on the server, which answers an empty array, so the empty text
        // shows.
        Assert.Contains("Keine Einträge", world.Run("back", "row 5 callDetailRowMenuButton", "menu historyXCallListRowMenu_Discounts"));

        // With the server stopped, loading fails and an error text replaces the list.
        world.StopServer();
        Assert.Contains("Die Rabatte konnten nicht geladen werden.", world.Run("back", "row 1 callDetailRowMenuButton", "menu historyXCallListRowMenu_Discounts"));
    }

    [Fact]
    public void TodoIsShownAndSetDoneOnTheServer()
    {
        using var world = new World().Registered();
        Assert.Contains("todoListView: 3 rows", world.Run("nav todoList"));
        Assert.Contains("Menge für die neue Filiale klären", world.Run("row 1 todoInformationButton"));
        Assert.Contains("Angebot nachfassen", world.Run("dialog ok", "row 1 todoDoneButton"));
        var after = world.Run("dialog ok");
        Assert.Contains("todoListView: 2 rows", after);
        Assert.DoesNotContain("Angebot nachfassen", after);

        world.StopServer();
        Assert.Contains("Die Liste konnte nicht geladen werden.", world.Run("nav todoList"));
    }

    [Fact]
    public void VisitListsShowVisitsAndRecordTheirStartAndEnd()
    {
        // editServer changes the server's data rather than the phone's, so the visit list arrives
        // empty.
        using (var empty = new World(editServer: d => d["VisitLists"] = new JArray()).Registered())
            Assert.Contains("textView_NoEntry: Keine Einträge", empty.Run("nav visitList"));
        using var world = new World().Registered();
        // The tour header row shows date, number and name; expanding it lists each visit with
        // state, customer and number.
        Assert.Contains("[1] 18.12.2026 | 3: Tour Wien 7. Bezirk", world.Run("nav visitList"));
        var visits = world.Run("expand 1");
        Assert.Contains("[2]   Besuch (Erledigt) - erledigt | Bäckerei Huber GmbH | +43 1 5231234", visits);
        Assert.Contains("[3]   Besuch (Geplant) - offen | Café Sonne KG", visits);

        var menu = world.Run("row 3 menuButton");
        // The end entry is offered only after the start: it is missing for the open visit, then
        // present after a fresh load of the list and again on the same screen.
        Assert.DoesNotContain("exec_customer_contact_end", menu);
        world.Run("menu exec_customer_contact_start");
        Assert.Contains("exec_customer_contact_end", world.Run("nav visitList", "expand 1", "row 3 menuButton"));
        Assert.Contains("exec_customer_contact_end", world.Run("row 3 menuButton"));
        world.Run("menu exec_customer_contact_end");
        // Reading KundeId 5002 back shows one contact carrying both start and end, with reason
        // visit.
        var visit = CustomerContact.GetCustomerContactByKundeId(5002).GetAwaiter().GetResult();
        Assert.Equal("visit", visit.Besuchsgrund);
        Assert.NotNull(visit.Datum);
        Assert.NotNull(visit.DatumZeitBis);
    }

    [Fact]
    public void RegistrationByNameShowsItsInformationAndIsReset()
    {
        // With an empty own number the phone is not registered, so registration goes by name.
        using var world = new World(d => d["ownNumber"] = "");
        Assert.Contains("editTextUserName: []", world.Run("nav registration"));
        // A blank name is refused before any request; gesperrt is refused by the server, leaving
        // no token and keeping the typed name.
        Assert.Contains("Bitte einen Benutzernamen eingeben.", world.Run("click buttonRegisterUser"));
        Assert.Contains("Die Registrierung ist fehlgeschlagen.", world.Run("dialog ok", "type editTextUserName gesperrt", "click buttonRegisterUser"));
        Assert.Null(Registration.GetAuthenticationToken());
        Assert.Contains("editTextUserName: [gesperrt]", world.Run("show"));

        var registered = world.Run("dialog ok", "nav registration", "type editTextUserName demo", "click buttonRegisterUser");
        Assert.Contains("Die Registrierung war erfolgreich.", registered);
        // The shown registration has the form name:id, with the same id as in the status test;
        // this user lacks VertreterId or Fremdquelle, so the warning follows.
        Assert.Contains("demo:5f3c9a1e7b2d4c60", registered);
        Assert.Contains("VertreterId oder Fremdquelle fehlt.", registered);

        // Updating the status syncs the phone list, so there is list metadata for the reset to
        // remove.
        world.Run("dialog ok", "click buttonUpdateStatus");
        Assert.NotNull(PhoneListSync.GetPhonesMeta());
        // The reset, once confirmed, brings back the Register button, clears the token and empties
        // the local phone list.
        Assert.Contains("buttonRegisterUser: (Registrieren)", world.Run("click buttonResetRegistration", "dialog ok"));
        Assert.Null(Registration.GetAuthenticationToken());
        Assert.Empty(PhoneListSync.getAllPhones());
    }

    [Fact]
    public void StatusShowsServerPhoneListAndUser()
    {
        using var world = new World().Registered();
        var status = world.Run("nav status");
        // The server's Version constant is shown with a v prefix.
        Assert.Contains("Server version: v1.4.0", status);
        Assert.Contains("Server status: Online", status);
        Assert.Contains("Phones sync: ", status);
        // Registered by phone number, the user shows as number:id.
        Assert.Contains("+436641000001:5f3c9a1e7b2d4c60", status);
        // Syncing the user reads the VertreterId and Fremdquelle stored on the server at
        // registration.
        Assert.Contains("Fremdquelle: RZA", world.Run("click buttonSyncUser"));
    }

    [Fact]
    public void StatusOfAnUnregisteredPhoneLeadsToTheRegistration()
    {
        using var world = new World(d => d["ownNumber"] = "");
        var status = world.Run("nav status");
        Assert.Contains("Nicht registriert.", status);
        Assert.Contains("RegistrationActivity", world.Run("click textViewNotRegistered"));
    }

    [Fact]
    public void SettingsAskForPermissionsThenTheOverlayAndOpenTheAppSettings()
    {
        using (var refusing = new World(d => d["permissions"]["userGrants"] = new JArray(), granted: false))
            Assert.DoesNotContain("repeated with no change", refusing.Run("nav settings"));
        using var world = new World(granted: false);
        var settings = world.Run("nav settings");
        // When grants are allowed, settings requests call-log access and then opens the overlay
        // permission screen for the package; the button opens the app's details screen.
        Assert.Contains("> permission request: READ_CALL_LOG allowed", settings);
        Assert.Contains("> android.settings.action.MANAGE_OVERLAY_PERMISSION package:welrivo.app", settings);
        Assert.Contains("> android.settings.APPLICATION_DETAILS_SETTINGS package:welrivo.app", world.Run("click buttonCheckPermissions"));
    }

    [Fact]
    public void QrScannerReadsTheCodeFromTheDrawerAndForAContact()
    {
        using var world = new World().Registered();
        Assert.Contains("textViewQrResult: Lieferschein 4711", world.Run("nav qrScanner", "scan Lieferschein 4711"));
        // Two backs leave the scanner screens; scanning from a contact's menu shows that contact's
        // name above the result.
        var forContact = world.Run("back", "back", "nav contactSearch", "click buttonContactCallSearch", "row 3 callDetailRowMenuButton", "menu historyXCallListRowMenu_QrScan");
        Assert.Contains("textView_ContactData: Café Sonne KG", forContact);
    }

    [Fact]
    public void DrawerOpensScreensAndBackReturns()
    {
        using var world = new World().Registered();
        Assert.Contains("VisitListActivity", world.Run("nav visitList"));
        // Back leaves the drawer's screen and returns to RegistrationActivity, the screen under
        // it.
        Assert.Contains("RegistrationActivity", world.Run("back"));
    }
}
