/*
 * Exercises the base extension and helper methods on in-memory data, temp files and a claims
 * principal, with no outside service. Person carries three differently attributed properties, so
 * label lookup has one case each. PersonView is a narrower shape for conversion, and Color pairs
 * an attributed enum member with a plain one. Each test builds its own data, so the tests share no
 * state.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using System.Text;
using LORVELOR.Guru.Framework.Base.Extensions;
using LORVELOR.Guru.Framework.Base.Helpers;
using LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Auth;
using Newtonsoft.Json;

namespace LORVELOR.Guru.Framework.Base.Tests;

public class HelperTests
{
    public class Person
    {
        [DisplayName("Full name")]
        public string Name { get; set; }
        [Display(Name = "Years")]
        public int Age { get; set; }
        [Display(Description = "Home town")]
        public string City { get; set; }
    }

    public class PersonView
    {
        public string Name { get; set; }
        public int Age { get; set; }
    }

    public enum Color
    {
        [Display(Name = "Red", Description = "The colour of fire")]
        Red,
        Blue
    }

    [Fact]
    public async Task Bytes_HashCompressBase64AndSave()
    {
        var data = Encoding.UTF8.GetBytes("hello");
        // ToSha256Hash is expected to give the 32-byte digest as lowercase hex text.
        Assert.Equal("2cf24dba5fb0a30e26e83b2ac5b9e29e1b161e5c1fa7425e73043362938b9824", data.ToSha256Hash());
        // Compress and Decompress must round-trip byte for byte; the last assert shows Decompress
        // throws on bytes that were never compressed.
        Assert.Equal(data, data.Compress().Decompress());
        Assert.Equal("aGVsbG8=", await data.ConvertFileToBase64());
        var path = Path.GetTempFileName();
        await data.SaveToFileAsync(path);
        Assert.Equal(data, await File.ReadAllBytesAsync(path));
        Assert.ThrowsAny<Exception>(() => data.Decompress());
    }

    [Fact]
    public void Streams_WriteCopyReadAndSave()
    {
        var stream = new MemoryStream();
        // "añb" is four UTF-8 bytes because ñ takes two, so the byte comparison also pins the
        // encoding WriteText uses.
        stream.WriteText("añb");
        // Writing leaves the position at the end; each rewind makes the next read or copy start at
        // byte 0.
        stream.ResetPosition();
        Assert.Equal(Encoding.UTF8.GetBytes("añb"), stream.ToByteArray());
        stream.ResetPosition();
        var copy = new MemoryStream();
        stream.CopyToStream(copy, 2);
        stream.ResetPosition();
        var memory = stream.AsMemoryStream();
        Assert.Equal(0, memory.Position);
        var path = Path.GetTempFileName();
        memory.SaveAsFile(path);
        Assert.Equal(copy.ToArray(), File.ReadAllBytes(path));
        copy.ResetPosition();
        Assert.Equal("añb", copy.ReadToEnd());
    }

    [Fact]
    public void Objects_CopyConvertAndInspect()
    {
        var person = new Person { Name = "Ana", Age = 30, City = "Lima" };
        var clone = person.Clone();
        Assert.NotSame(person, clone);
        Assert.Equal("Lima", clone.City);
        Assert.Equal(30, person.Cast<Person, PersonView>().Age);
        // A string that can't become a PersonView gives null instead of an exception.
        Assert.Null("not json".Cast<string, PersonView>());
        Assert.Equal("Ana", person.Mapper<Person, PersonView>().Name);
        Assert.True(((Person)null).IsNull());
        Assert.True(person.IsNotNull());

        var target = new Person { Name = "Bob", Age = 1, City = "Quito" };
        // The anonymous-object selector names the properties to take from person: Name and City
        // change, and Age keeps its 1.
        target.CopyProperties(person, x => new { x.Name, x.City });
        Assert.Equal(("Ana", 1, "Lima"), (target.Name, target.Age, target.City));
        // A selector returning a single member rather than an anonymous object is rejected with
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => target.CopyProperties(person, x => x.Age));

        // Keys come from DisplayName or Display.Name where set, else the property name, as City
        // shows, since its Display has only a Description. The map then replaces values by
        // property name, so City reads Cusco.
        IDictionary<string, object> dynamicObject = person.GetDynamicObject(new Dictionary<string, string> { { "City", "Cusco" } });
        Assert.Equal("Ana", dynamicObject["Full name"]);
        Assert.Equal(30, dynamicObject["Years"]);
        Assert.Equal("Cusco", dynamicObject["City"]);
        IDictionary<string, object> asObject = ((object)person).GetDynamicObject(new Dictionary<string, string>());
        Assert.Equal(("Ana", "Lima"), (asObject["Full name"], asObject["City"]));
        Assert.Equal("Lima", person.GetPropertyValue("City"));
        // Name lookup is case-sensitive: "city" finds nothing and yields null rather than
        // throwing.
        Assert.Null(person.GetPropertyValue("city"));
    }

    [Fact]
    public void EnumsAndDoubles_ReadAttributesAndMapNaN()
    {
        Assert.Equal("Red", Color.Red.GetAttribute<DisplayAttribute>().Name);
        Assert.Equal("The colour of fire", Color.Red.GetDescription());
        Assert.Throws<NullReferenceException>(() => Color.Blue.GetDescription());
        // CheckNaN turns NaN into 0 but passes other values, infinity included, through unchanged.
        Assert.Equal(0, double.NaN.CheckNaN());
        Assert.Equal(double.PositiveInfinity, double.PositiveInfinity.CheckNaN());
    }

    [Fact]
    public void Predicates_CombineAndFilter()
    {
        var people = new List<Person> { new() { Name = "Ana", Age = 30 }, new() { Name = "Bob", Age = 15 }, new() { Name = "Eva", Age = 70 } };
        // Starting from true and adding And clauses keeps ages 18 to 64: 30 passes, while 15 and
        // 70 fail.
        var adults = PredicateHelper.New<Person>(true).And(p => p.Age >= 18).And(p => p.Age < 65);
        Assert.Equal(new[] { "Ana" }, people.AsQueryable().Where(adults).Select(p => p.Name));
        // Starting from false and adding Or clauses selects ages outside that range, here 15 and
        // 70.
        var edges = PredicateHelper.New<Person>(false).Or(p => p.Age < 18).Or(p => p.Age >= 65);
        Assert.Equal(new[] { "Bob", "Eva" }, people.Where(edges.Compile()).Select(p => p.Name));
        Assert.False(PredicateHelper.False<Person>().Compile()(people[0]));
    }

    [Fact]
    public async Task Zip_CreateAndReadBack()
    {
        var zip = await ZipHelper.CreateZipFile(new Dictionary<string, byte[]>
        {
            { "a.txt", Encoding.UTF8.GetBytes("A") }, { "__MACOSX/a.txt", Encoding.UTF8.GetBytes("M") }, { "empty.txt", [] }
        });
        // Of three entries only the plain one comes back: the __MACOSX entry and the zero-length
        // entry are dropped on the round trip.
        var files = await ZipHelper.GetFiles(zip);
        Assert.Equal("a.txt", Assert.Single(files).Item1);

        var bag = new ConcurrentBag<Tuple<string, byte[]>> { new("dir/b.txt", Encoding.UTF8.GetBytes("B")), new("dir/.hidden", Encoding.UTF8.GetBytes("H")) };
        // A file name starting with a dot is dropped too, leaving the one ordinary entry with its
        // folder path kept.
        var entry = Assert.Single(await ZipHelper.GetFiles(await ZipHelper.CreateZipFileTuple(bag)));
        Assert.Equal(("dir/b.txt", "B"), (entry.Item1, Encoding.UTF8.GetString(entry.Item2)));
    }

    [Fact]
    public void Session_ReadsUserContextClaims()
    {
        var applicationId = Guid.NewGuid();
        var context = new UserContext { Username = "ana", CurrentApplication = new ApplicationData { Id = applicationId } };
        context.UserApplicationClaims.Add(new UserApplicationClaim { ApplicationId = applicationId, Claims = { { "role", "admin" } } });
        // The context travels as JSON in a claim of type "UserContext", which GetUserContext reads
        // back.
        var principal = new ClaimsPrincipal(new ClaimsIdentity([new Claim("UserContext", JsonConvert.SerializeObject(context))]));

        var read = CurrentSession.GetUserContext(principal);
        Assert.Equal("ana", read.Username);
        // With only a type, any value in the UserApplicationClaims entry counts. With a value, it
        // must match too.
        Assert.True(read.ExistClaim("role", "admin"));
        Assert.True(read.ExistClaim("role"));
        Assert.False(read.ExistClaim("role", "user"));
        Assert.False(read.ExistClaim("other"));
        // An empty UserContext answers false for both overloads instead of throwing.
        Assert.False(new UserContext().ExistClaim("role") || new UserContext().ExistClaim("role", "admin"));
        Assert.ThrowsAny<Exception>(() => CurrentSession.GetUserContext(new ClaimsPrincipal(new ClaimsIdentity())));
    }
}
