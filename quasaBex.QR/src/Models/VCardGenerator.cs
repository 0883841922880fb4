using System;
using System.Linq;
using System.Text;

namespace quasaBex.QR.Models;

/// <summary>
/// Builds a vCard formatted string from contact details
/// </summary>
public class VCardGenerator
{
    public static string? GenerateVCard(string firstName, string lastName, string phone, string company, string email, string website)
    {
        return GenerateVCard(firstName, lastName, phone, company, email, website, DateTime.UtcNow);
    }

    public static string? GenerateVCard(string firstName, string lastName, string phone, string company, string email, string website, DateTime dateTimeNow)
    {
        // Returns null only when every field is empty; whitespace-only fields still produce a card
        // containing just the required lines.
        if (string.IsNullOrEmpty(lastName) && string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(phone) && string.IsNullOrEmpty(company) && string.IsNullOrEmpty(email) && string.IsNullOrEmpty(website))
        {
            return null;
        }

        var vcard = new CrlfStringBuilder() // Custom builder to omit redundant crlf at the end
            .AppendLine("BEGIN:VCARD")
            .AppendLine("VERSION:3.0");

        // N and FN are written when a first name or a last name is present.
        if (!string.IsNullOrWhiteSpace(firstName) || !string.IsNullOrWhiteSpace(lastName))
        {
            vcard.AppendLine($"N:{lastName};{firstName};;;")
                 .AppendLine($"FN:{string.Join(" ", new[] { firstName, lastName }.Where(x => !string.IsNullOrEmpty(x)))}");
        }
        if (!string.IsNullOrWhiteSpace(company))
        {
            vcard.AppendLine("ORG:" + company);
        }
        if (!string.IsNullOrWhiteSpace(email))
        {
            vcard.AppendLine("EMAIL;TYPE=PREF,INTERNET:" + email);
        }
        if (!string.IsNullOrWhiteSpace(website))
        {
            vcard.AppendLine("URL:" + website);
        }
        if (!string.IsNullOrWhiteSpace(phone))
        {
            vcard.AppendLine("TEL;TYPE=WORK,voice:" + phone);
        }

        vcard
            .AppendLine($"REV:{dateTimeNow:yyyyMMddTHHmmssZ}")
            .Append("END:VCARD");

        return vcard.ToString();
    }


    // Minimal builder that ends lines with CRLF and allows a final line without one
    private class CrlfStringBuilder
    {
        private readonly StringBuilder _sb = new StringBuilder();

        public CrlfStringBuilder AppendLine(string s)
        {
            _sb.Append(s + "\r\n");
            return this;
        }

        public CrlfStringBuilder Append(string s)
        {
            _sb.Append(s);
            return this;
        }

        public override string ToString() => _sb.ToString();
    }
}
