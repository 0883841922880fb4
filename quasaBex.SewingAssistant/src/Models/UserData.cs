/*
 * A user's account profile with identity, contact, demographic and culture fields, plus access
 * entries and active devices. Several fields are typed object, so they can take any value assigned
 * to them.
 */
namespace quasaBex.SewingAssistant.Models;

public class UserData
{
    public long Id { get; set; }

    public Guid SewnetId { get; set; }

    public string Email { get; set; }

    public object PhoneNumber { get; set; }

    public object Gender { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    public object Address1 { get; set; }

    public object City { get; set; }

    public object State { get; set; }

    public object PostalCode { get; set; }

    public string Country { get; set; }

    public long BirthMonth { get; set; }

    public object BirthYear { get; set; }

    public string PreferredCulture { get; set; }

    public string[] Access { get; set; }

    public object[] QuasaBexActiveDevices { get; set; }
}
