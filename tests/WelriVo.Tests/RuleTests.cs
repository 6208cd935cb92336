using System.Net;
using WelriVo.Model;

namespace WelriVo.Tests;

// Rules of the app's own classes, over the phone list the app synced from the server.
public class RuleTests : IDisposable
{
    readonly World world = new World().Registered();

    public void Dispose() => world.Dispose();

    [Fact]
    public void FourCriteriaSearchNeedsEveryCriterionAndFindsAnsprechpartner()
    {
        // An empty criterion matches anything; zip 1070 gives the rows of companies 101 and 102,
        // including a person's own number.
        var zip = Contact.FindContacts("", "", "1070", "");
        Assert.Equal(new[] { 101, 102 }, zip.Select(c => c.id).Distinct().OrderBy(id => id));
        Assert.Contains(zip, c => c.ansprechpartnerName == "Anna Berger" && c.number == "+43 1 5267789");

        // Matching the person anna also returns the company's row with no person, so a hit brings
        // its company along.
        var byPerson = Contact.FindContacts("", "anna", "", "");
        Assert.All(byPerson, c => Assert.Equal("Café Sonne KG", c.name));
        Assert.Contains(byPerson, c => c.ansprechpartnerName == null && c.number == "+43 1 5267788");

        // The spaced national form 0664 111 still finds Maria Huber's number; adding a zip that
        // differs gives nothing, so every criterion must hold.
        var byNumber = Assert.Single(Contact.FindContacts("0664 111", "", "", ""));
        Assert.Equal("Maria Huber", byNumber.ansprechpartnerName);
        Assert.Equal("+43 664 1112233", byNumber.number);
        Assert.Empty(Contact.FindContacts("0664 111", "", "1100", ""));
    }

    [Fact]
    public void FreeTextSearchMatchesNamesPlacesAndOnlyTheNumbersHit()
    {
        // The town hits both Gasthaus Linde rows; a number hits only its own row; a blank text
        // matches all five companies.
        Assert.Equal(new[] { "Gasthaus Linde", "Gasthaus Linde" }, Contact.FindContacts("mödling").Select(c => c.name));
        var josef = Assert.Single(Contact.FindContacts("0676 222"));
        Assert.Equal("Josef Huber", josef.ansprechpartnerName);
        Assert.Equal(5, Contact.FindContacts(" ").Select(c => c.id).Distinct().Count());
    }

    [Fact]
    public void AllContactsAreSortedByCompanyWithTheCompanyBeforeItsPeople()
    {
        var all = Contact.GetAllContacts();
        Assert.Equal(10, all.Count);
        // Rows follow company name; within company 101 the two company rows with a null person
        // come before its people.
        Assert.Equal(all.Select(c => c.name).OrderBy(n => n), all.Select(c => c.name));
        var huber = all.Where(c => c.id == 101).ToList();
        Assert.Equal(new string[] { null, null, "Josef Huber", "Maria Huber" }, huber.Select(c => c.ansprechpartnerName));
    }

    [Fact]
    public void ContactsForCallNumbersGiveTheCompanyAndTheAnsprechpartnerOfEachHit()
    {
        // Each hit keeps the number searched for; the unknown number yields no row, and Josef
        // Huber's number yields both the company row and his own.
        var found = Contact.FindContacts(new List<string> { "+436762223344", "+436509876543", "+4315231234" }, false, true);
        Assert.Equal(new[] { "+436762223344", "+436762223344", "+4315231234" }, found.Select(c => c.phoneNumberSearchParameter));
        Assert.Equal("+43 676 2223344", found[1].number);
        Assert.Equal("Josef Huber", found[1].ansprechpartnerName);
        Assert.Null(Contact.FindContact("+436509876543"));
    }

    [Fact]
    public void PhoneListMatchesNumbersInAnyFormButNotShortSuffixes()
    {
        // Every stored number, of company and person alike, is in plus-and-digits form.
        Assert.All(PhoneListSync.getAllPhones().SelectMany(p => p.AnsprechpartnerList.Select(a => a.PhoneNumberPrimary).Append(p.PhoneNumberPrimary)),
            number => Assert.Matches(@"^\+\d+$", number));
        var hits = PhoneListSync.FindPhones(new List<string> { "015231234", "0043 664 111 22 33", "1234", "+43 (699) 333-44-55" });
        // Numbers written with 0, 00, spaces, brackets or dashes all match, while the four digits
        // 1234 give null instead of a suffix match and keep their place in the result.
        Assert.Equal(new int?[] { 101, 101, null, 102 }, hits.Select(p => p?.Id));
        Assert.Equal("015231234", hits[0].PhoneNumberSearchParameter);
        Assert.Equal("0043 664 111 22 33", hits[1].PhoneNumberSearchParameter);
        Assert.Equal("+4315231234", PhoneListSync.ClearPhoneNumber("0043 1 523 12 34"));
    }

    [Fact]
    public void DistanceIsMeasuredInMetresOnTheEarth()
    {
        // One degree of longitude at the equator: 2π × 6371000 / 360 ≈ 111195 m, on a mean Earth
        // radius of about 6371 km.
        Assert.Equal(111195, new GeoCoordinate(0, 0).GetDistanceTo(new GeoCoordinate(0, 1)), 0);
        Assert.Equal(124, new GeoCoordinate(48.1985, 16.3545).GetDistanceTo(new GeoCoordinate(48.199, 16.353)), 0);
        Assert.Equal(124, Contact.GetAllContacts().First(c => c.id == 101).Distance(new GeoCoordinate(48.1985, 16.3545)).Value, 0);
    }

    [Fact]
    public void CustomerContactIsInsertedThenUpdatedByIdKeepingItsStart()
    {
        var start = new DateTime(2026, 12, 18, 9, 0, 0);
        // The insert sends Id 0, so the server assigns the id; the update sends only Id, KundeId
        // and the end, and Datum survives because the server keeps fields sent as null.
        var inserted = CustomerContact.UpsertCustomerContact(new Model.CustomerContact { KundeId = 5003, AdressId = 103, Datum = start, Besuchsgrund = "search" }).GetAwaiter().GetResult();
        Assert.True(inserted.Id > 0);
        var updated = CustomerContact.UpsertCustomerContact(new Model.CustomerContact { Id = inserted.Id, KundeId = 5003, DatumZeitBis = start.AddHours(1) }).GetAwaiter().GetResult();
        Assert.Equal(inserted.Id, updated.Id);
        Assert.Equal(start, updated.Datum);
        // Only 5003 has a contact, so the list holds one latest record, carrying the updated end.
        var listed = Assert.Single(CustomerContact.GetCustomerContactsByKundeIds(new List<int> { 5003, 5004 }).GetAwaiter().GetResult());
        Assert.Equal(start.AddHours(1), listed.DatumZeitBis);
        // GetKundeId reads the server's address-to-customer map for address 103.
        Assert.Equal(5003, CustomerContact.GetKundeId(103).GetAwaiter().GetResult());
    }

    [Fact]
    public void AnUnregisteredUserGetsNothingFromTheServer()
    {
        using var client = new HttpClient();
        // A direct request as a user never registered is stopped by the server's filter with 401.
        var response = client.GetAsync(RestServiceHelper.CreateApiUri("v5/TodoList?User=nobody&HwId=x&ClientVersion=1&isDone=false")).GetAwaiter().GetResult();
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        // After the local registration is cleared, the app's own call returns null rather than
        // throwing, and the app reports itself unregistered.
        Registration.ClearLocalRegistration();
        Assert.Null(TodoList.GetTodoList().GetAwaiter().GetResult());
        Assert.False(Registration.IsRegistrationDoneAsync().GetAwaiter().GetResult());
    }
}
