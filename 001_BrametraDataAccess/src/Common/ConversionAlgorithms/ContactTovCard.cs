using System;
using System.Linq;
using System.Text;

namespace Brametra.DataAccess.Common.ConversionAlgorithms
{
    /// <summary>
    /// Builds vCard 3.0 text from one contact; each instance appends to a single buffer, so Convert
    /// is meant to be called once per instance.
    /// </summary>
    class ContactTovCard : vCardSimple
    {
        IBrametraContact contact_;
        /// <summary>
        /// Never cleared, so a second Convert call on the same instance returns the first card
        /// followed by a second one.
        /// </summary>
        System.Text.StringBuilder vcard_ = new StringBuilder();

        public ContactTovCard(IBrametraContact contact)
        { 
            contact_ = contact;
        }

        public string Convert()
        {
            // BEGIN and VERSION must come first and END last for readers to frame the card; the
            // fields in between may be reordered freely.
            AddContentLine("BEGIN", "VCARD");
            AddContentLine("VERSION", "3.0");

            //One of the required properties defined in RFC specs.
            AddType_N();

            //Use BRAMETRA properties in best match to vCard
            // (ref: http://msdn.microsoft.com/en-us/library/ee219371(v=PROD.10).aspx)
            AddType_FN();
            AddType_NICKNAME();
            AddType_ORG();
            AddType_TITLE();
            AddType_NOTE();
            AddType_TEL();
            AddType_ADR();
            AddType_URL();
            AddType_FBURL();
            AddType_ROLE();
            AddType_BDAY();
            AddType_X_MS_ANNIVERSARY();
            AddType_EMAIL();
            AddType_X_MS_IMADDRESS();
            AddType_X_MS_MANAGER();
            AddType_X_MS_ASSISTANT();
            AddType_X_MS_SPOUSE();
            // The second call writes a duplicate X-MS-SPOUSE line whenever SpouseName is set.
            AddType_X_MS_SPOUSE();
            // PHOTO goes last because it writes straight into the buffer rather than through
            // AddContentLine.
            AddType_PHOTO();

            AddContentLine("END", "VCARD");
            return vcard_.ToString();
        }

        private void AddType_N()
        {
            // N is written only when at least one of its five parts is present; empty parts still
            // keep their slot, so "Smith;;;;" keeps Surname in position 0.
            if (!String.IsNullOrEmpty(contact_.Surname) || !String.IsNullOrEmpty(contact_.GivenName) ||
                !String.IsNullOrEmpty(contact_.MiddleName) || !String.IsNullOrEmpty(contact_.DisplayNamePrefix)
                || !String.IsNullOrEmpty(contact_.Generation))
            {
                // Values are not escaped, so a semicolon inside a name shifts every later
                // component when the card is read back.
                AddContentLine(String.Format("N:{0};{1};{2};{3};{4}",
                    contact_.Surname, contact_.GivenName, contact_.MiddleName, contact_.DisplayNamePrefix,
                    contact_.Generation));
            }
        }

        private void AddType_FN()
        {
            if (!String.IsNullOrEmpty(contact_.DisplayName))
            {
                AddContentLine("FN", contact_.DisplayName);
            }
        }

        private void AddType_NICKNAME()
        {
            if (!String.IsNullOrEmpty(contact_.NickName))
            {
                AddContentLine("NICKNAME", contact_.NickName);
            }
        }

        private void AddType_ORG()
        {
            if (!String.IsNullOrEmpty(contact_.CompanyName) || !String.IsNullOrEmpty(contact_.Department))
            {
                // Company and department share one line as two components, which the importer
                // splits again on the semicolon.
                AddContentLine( String.Format("ORG:{0};{1}", contact_.CompanyName, contact_.Department) );
            }
        }

        private void AddType_TITLE()
        {
            if (!String.IsNullOrEmpty(contact_.JobTitle))
            {
                AddContentLine("TITLE", contact_.JobTitle);
            }
        }

        private void AddType_NOTE()
        {
            // Body must not be null here, because PlainText is read without a check.
            BrametraMessageBody body = contact_.Body;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("NOTE:");
            // Plain text wins over compressed RTF; the RTF is converted only when there is no
            // plain text.
            if (String.IsNullOrEmpty(body.PlainText))
            {
                if (body.RtfCompressed != null)
                {
                    string s = body.ConvertRtfCompressedToPlainText();
                    sb.Append(s);
                }
            }
            else
            {
                sb.Append(body.PlainText);
            }
            // When neither body form has text this still emits the bare line "NOTE:", because the
            // one-argument overload checks only for an empty line.
            AddContentLine(sb.ToString());
        }

        private void AddType_TEL()
        {
            if (!String.IsNullOrEmpty(contact_.BusinessPhone))
            {
                // Both business numbers use "work,voice"; the importer tells them apart only by
                // order, filling BusinessPhone first and then BusinessPhone2.
                AddContentLine(String.Format("TEL;TYPE={0}:{1}", "work,voice", contact_.BusinessPhone));
            }
            if (!String.IsNullOrEmpty(contact_.BusinessPhone2))
            {
                AddContentLine(String.Format("TEL;TYPE={0}:{1}", "work,voice", contact_.BusinessPhone2));
            }          
            if (!String.IsNullOrEmpty(contact_.HomePhone))
            {
                AddContentLine(String.Format("TEL;TYPE={0}:{1}", "home,voice", contact_.HomePhone));
            }
            if (!String.IsNullOrEmpty(contact_.MobilePhone))
            {
                AddContentLine(String.Format("TEL;TYPE={0}:{1}", "cell,voice", contact_.MobilePhone));
            }
            if (!String.IsNullOrEmpty(contact_.CarPhone))
            {
                AddContentLine(String.Format("TEL;TYPE={0}:{1}", "car,voice", contact_.CarPhone));
            }
            if (!String.IsNullOrEmpty(contact_.OtherTelephone))
            {
                // Plain "voice" with a single parameter is what the importer maps back to
                // OtherTelephone.
                AddContentLine(String.Format("TEL;TYPE={0}:{1}", "voice", contact_.OtherTelephone));
            }
            if (!String.IsNullOrEmpty(contact_.Pager))
            {
                AddContentLine(String.Format("TEL;TYPE={0}:{1}", "pager,voice", contact_.Pager));
            }
            if (!String.IsNullOrEmpty(contact_.BusinessFax))
            {
                AddContentLine(String.Format("TEL;TYPE={0}:{1}", "work,fax", contact_.BusinessFax));
            }
            if (!String.IsNullOrEmpty(contact_.HomeFax))
            {
                AddContentLine(String.Format("TEL;TYPE={0}:{1}", "home,fax", contact_.HomeFax));
            }
            if (!String.IsNullOrEmpty(contact_.PrimaryFax))
            {
                AddContentLine(String.Format("TEL;TYPE={0}:{1}", "fax", contact_.PrimaryFax));
            }

            //The remainders have no common TYPE defined in RFC specs
            if (!String.IsNullOrEmpty(contact_.HomePhone2))
            {
                // HomePhone2 shares "home,voice" with HomePhone, so it round-trips only because it
                // is written after HomePhone.
                AddContentLine(String.Format("TEL;TYPE={0}:{1}", "home,voice", contact_.HomePhone2));
            }
            if (!String.IsNullOrEmpty(contact_.Isdn))
            {
                AddContentLine(String.Format("TEL;TYPE={0}:{1}", "isdn", contact_.Isdn));
            }
            if (!String.IsNullOrEmpty(contact_.PrimaryPhone))
            {
                // A bare "pref" sets PrimaryPhone on import, but no voice or fax flag is raised,
                // so no second field is filled.
                AddContentLine(String.Format("TEL;TYPE={0}:{1}", "pref", contact_.PrimaryPhone));
            }
            if (!String.IsNullOrEmpty(contact_.AssistantPhone))
            {
                // The X-MS-TEL TYPE values must match the upper-case names that ParseType_X_MS_TEL
                // searches for.
                AddContentLine(String.Format("X-MS-TEL;TYPE={0}:{1}", "ASSISTANT", contact_.AssistantPhone));
            }
            if (!String.IsNullOrEmpty(contact_.CompanyMainPhone))
            {
                AddContentLine(String.Format("X-MS-TEL;TYPE={0}:{1}", "COMPANY", contact_.CompanyMainPhone));
            }
            if (!String.IsNullOrEmpty(contact_.Callback))
            {
                AddContentLine(String.Format("X-MS-TEL;TYPE={0}:{1}", "CALLBACK", contact_.Callback));
            }
            if (!String.IsNullOrEmpty(contact_.RadioPhone))
            {
                AddContentLine(String.Format("X-MS-TEL;TYPE={0}:{1}", "RADIO", contact_.RadioPhone));
            }
            if (!String.IsNullOrEmpty(contact_.TtyTddPhone))
            {
                AddContentLine(String.Format("X-MS-TEL;TYPE={0}:{1}", "TTYTDD", contact_.TtyTddPhone));
            }

        }

        private void AddType_ADR()
        {
            AddType_ADR("work", 
                contact_.BusinessAddressStreet, contact_.BusinessAddressCity, contact_.BusinessAddressState,
                contact_.BusinessAddressPostalCode, contact_.BusinessAddressCountryOrRegion);
            AddType_ADR("home",
                contact_.HomeAddressStreet, contact_.HomeAddressCity, contact_.HomeAddressState,
                contact_.HomeAddressPostalCode, contact_.HomeAddressCountryOrRegion);
            // Other address goes out as "postal", which the importer maps to the Other address
            // fields.
            AddType_ADR("postal",
                contact_.OtherAddressStreet, contact_.OtherAddressCity, contact_.OtherAddressState,
                contact_.OtherAddressPostalCode, contact_.OtherAddressCountryOrRegion);
        }

        /// <summary>
        /// The first two ADR components (post office box and extended address) are always left
        /// empty, so the street sits at index 2, where the importer expects it.
        /// </summary>
        private void AddType_ADR(string type,
            string street, string city, string region,
            string postalCode, string country)
        {
            // The line is skipped only when all five parts are empty.
            if (String.IsNullOrEmpty(street) && String.IsNullOrEmpty(city) && String.IsNullOrEmpty(region) &&
               String.IsNullOrEmpty(postalCode) && String.IsNullOrEmpty(country))
            {
                return;
            }
            AddContentLine(
                String.Format("ADR;TYPE={0}:{1};{2};{3};{4};{5};{6};{7}",
                type, "", "", street, city, region, postalCode, country));
        }

        private void AddType_URL()
        {
            if (!String.IsNullOrEmpty(contact_.BusinessHomePage))
            {
                AddContentLine("URL;TYPE=work", contact_.BusinessHomePage);
            }
        }

        private void AddType_FBURL()
        {
            if (!String.IsNullOrEmpty(contact_.FreeBusyLocation))
            {
                AddContentLine("FBURL", contact_.FreeBusyLocation);
            }
        }

        private void AddType_ROLE()
        {
            if (!String.IsNullOrEmpty(contact_.Profession))
            {
                AddContentLine("ROLE", contact_.Profession);
            }
        }

        private void AddType_BDAY()
        {
            if (contact_.Birthday.HasValue)
            {
                // Formatted as yyyyMMdd by the DateTime? overload, e.g. 1980-03-07 becomes
                // "19800307", the only format the importer accepts.
                AddContentLine("BDAY", contact_.Birthday);
            }
        }

        private void AddType_X_MS_ANNIVERSARY()
        {
            if (contact_.WeddingAnniversary.HasValue)
            {
                AddContentLine("X-MS-ANNIVERSARY", contact_.WeddingAnniversary);
            }
        }

        private void AddType_EMAIL()
        {
            if (!String.IsNullOrEmpty(contact_.Email1EmailAddress))
            {
                AddContentLine("EMAIL;TYPE=internet", contact_.Email1EmailAddress);
            }
            if (!String.IsNullOrEmpty(contact_.Email2EmailAddress))
            {
                AddContentLine("EMAIL;TYPE=internet", contact_.Email2EmailAddress);
            }
            if (!String.IsNullOrEmpty(contact_.Email3EmailAddress))
            {
                AddContentLine("EMAIL;TYPE=internet", contact_.Email3EmailAddress);
            }
            if (!String.IsNullOrEmpty(contact_.Telex))
            {
                // Telex goes out as an EMAIL of type "tlx" because the importer routes that type
                // back to Telex.
                AddContentLine("EMAIL;TYPE=tlx", contact_.Telex);
            }
        }

        private void AddType_X_MS_IMADDRESS()
        {
            if (!String.IsNullOrEmpty(contact_.InstantMessagingAddress))
            {
                AddContentLine("X-MS-IMADDRESS", contact_.InstantMessagingAddress);
            }
        }

        private void AddType_X_MS_MANAGER()
        {
            if (!String.IsNullOrEmpty(contact_.Manager))
            {
                AddContentLine("X-MS-MANAGER", contact_.Manager);
            }
        }

        private void AddType_X_MS_ASSISTANT()
        {
            if (!String.IsNullOrEmpty(contact_.AssistantName))
            {
                AddContentLine("X-MS-ASSISTANT", contact_.AssistantName);
            }
        }

        private void AddType_X_MS_SPOUSE()
        {
            if (!String.IsNullOrEmpty(contact_.SpouseName))
            {
                AddContentLine("X-MS-SPOUSE", contact_.SpouseName);
            }
        }

        private void AddType_PHOTO()
        {
            byte[] pic = contact_.ContactPicture;
            // An empty but non-null array passes this check and yields a PHOTO header with no
            // data.
            if (pic == null) { return; }
            string base64String = System.Convert.ToBase64String(pic);

            StringBuilder sb = new StringBuilder();
            // The header ends its own line, and the Base64 data follows on continuation lines that
            // each start with a space.
            sb.AppendLine("PHOTO;ENCODING=b;TYPE=JPEG:");
            // The leading space makes the first data chunk a continuation of the header line once
            // unfolded.
            FoldLine(" " + base64String, sb); 
            //Adding a newline here is critical; otherwise, the Contact's body will start off
            //at the whoever comes immediately before this contact in the VSOUU ITEM element.
            sb.AppendLine("");
            vcard_.Append(sb.ToString());
        }

        private void AddContentLine(string type, DateTime? dt)
        {
            if (!dt.HasValue) { return; }
            // Only the date part is kept; the time of day is dropped.
            AddContentLine(type, dt.Value.ToString("yyyyMMdd"));       
        }

        protected void AddContentLine(string name, string value)
        {
            // Properties with empty values are left out entirely.
            if (String.IsNullOrEmpty(value))
            {
                return;
            }
            System.Text.StringBuilder line = new System.Text.StringBuilder();
            line.Append(name);
            line.Append(':');
            line.Append(value);
            AddContentLine(line.ToString());
        }

        protected void AddContentLine(string line)
        {
            if (String.IsNullOrEmpty(line))
            {
                return;
            }
            FoldLine(line, vcard_);
        }

        /// <summary>
        /// Folds to the 75-octet line limit: the first segment holds up to 75 characters, and each
        /// later one holds 74 after a leading space. A 200-character line becomes 75 + (1 + 74) +
        /// (1 + 51).
        /// </summary>
        protected void FoldLine(string line, System.Text.StringBuilder sb)
        {
            // CR is removed and LF becomes the two characters "\n", so a multi-line note stays one
            // logical line. Backslashes, commas and semicolons are not escaped.
            line = line.Replace("\r", "").Replace("\n", "\\n");
            int currentIndex = 0;
            // An empty line gives length 0, so nothing is appended, not even CRLF.
            int length = Math.Min(75, line.Length - currentIndex);
            while (length > 0)
            {
                sb.Append(line.Substring(currentIndex, length));
                sb.Append("\r\n");
                currentIndex += length;
                length = Math.Min(74, line.Length - currentIndex);
                // The space is written only when more text follows, so the last segment is never
                // followed by a dangling continuation marker.
                if (length > 0) { sb.Append(" "); }
            }
        }
    }
}
