/*
 * Holds a contact's name, title, phone, mail, web and address fields as settable strings and
 * derives display and dial values from them. The static helpers work on any string: phone
 * normalization reads the app-wide ApplicationRunAs mode to choose its rules, and the validators
 * check mail and phone input with regular expressions.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
namespace Gem2Go
{
  
   public class ContactData
    {
        public string TitelVorangestellt { get; set; }

        public string Vorname { get; set; }

        public string Nachname { get; set; }

        public string TitelNachgestellt { get; set; }

        public string Telefon1 { get; set; }

        public string Mobile { get; set; }

        public string EMail { get; set; }

        public string Web { get; set; }

        public string Strasse { get; set; }

        public string Hausnummer { get; set; }

        public string Plz { get; set; }

        public string Ort { get; set; }

        /// <summary>
        /// Joins pre-title, first name and last name with single spaces, skipping null or empty
        /// parts, and appends the post-title after a comma; e.g. Dr, Anna, Berger, MSc gives "Dr
        /// Anna Berger, MSc". Returns null rather than an empty string when no part is set.
        /// </summary>
        public string getCombinedName()
        {
            var sb = new StringBuilder();

            if (!string.IsNullOrEmpty(TitelVorangestellt))
            {
                sb.AppendFormat("{0}{1}", sb.Length > 0 ? " " : "", TitelVorangestellt);
            }

            if (!string.IsNullOrEmpty(Vorname))
            {
                sb.AppendFormat("{0}{1}", sb.Length > 0 ? " " : "", Vorname);
            }

            if (!string.IsNullOrEmpty(Nachname))
            {
                sb.AppendFormat("{0}{1}", sb.Length > 0 ? " " : "", Nachname);
            }

            if (!string.IsNullOrEmpty(TitelNachgestellt))
            {
                sb.AppendFormat(", {0}", TitelNachgestellt);
            }

            if (sb.Length > 0)
            {
                return sb.ToString();
            }
            else
            {
                return null;
            }

        }
        public static string getNormalizedTelefon(string telNr)
        {
            if (!string.IsNullOrEmpty(telNr))
            {
                //Normalisierung der Rufnummer nur wenn nicht SOLNOREN, da dort alle Rufnummern in der Form "0711 810 699 316" hinterlegt sind.
                if(App.ApplicationRunAs == Gem2Go.App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == Gem2Go.App.AppRunAs.Gem2GoSOLNORENShell)
                {
                    telNr = telNr.Replace(" ", "");
                    return telNr;
                }

                string ccc = ""; //Ländercode z.B. +49

                telNr = telNr.Trim();
                //https://de.wikipedia.org/wiki/Internationale_Vorwahl#Tabelle_der_gebr.C3.A4uchlichen_Einw.C3.A4hlvorwahlen


                if (telNr.StartsWith("+"))
                {
                    ccc = Regex.Match(telNr, @"\+\d{1,3}").Value;//z.B. +1 bis +999
                }
                else if (telNr.StartsWith("00"))
                {
                    ccc = Regex.Match(telNr, @"\d{1,5}").Value;//z.B. 001 bis 099999
                }
                else if (telNr.StartsWith("0"))
                {
                    ccc = "0";
                }

                // Splits off the prefix, keeps only digits and drops a trunk zero after a prefix:
                // "+49 (0)711 123" gives ccc "+49", rest "(0)711123", digits "0711123", result
                // "+49711123". Input without a recognized prefix keeps its digits unchanged.
                telNr = telNr.Substring(ccc.Length);
                telNr = telNr.Replace(" ", "");
                telNr = Regex.Replace(telNr, @"[^\d]", "");
                if (telNr.StartsWith("0") && ccc!="")
                {
                    telNr = telNr.Substring(1);
                }
                return ccc + telNr;

            }
            else
            {
                return "";
            }
        }


        public static string emailValidationRegex
        {
            get 
            {
                return @"^\S+@\S+\.\w+$";
            }
        }
       
        public static bool isMailValid(string email)
        {
            // Regex.IsMatch throws ArgumentNullException for a null address.
            return Regex.IsMatch(email, emailValidationRegex);
        }

        public static bool isTelefonValid(string tel)
        {
            // The character class spans space to slash, so brackets, plus, hyphen, dot and slash
            // pass as well as digits; an empty string fails because at least one character is
            // required.
            return Regex.IsMatch(tel, @"^(\+\d{1,3})?[\d -/]+$"); //test on regexpal.com
        }
    }
}
