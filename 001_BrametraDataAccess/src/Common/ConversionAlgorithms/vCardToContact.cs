/*
 * Turns vCard text into a new contact item. Convert first clears the state left by the last call
 * and has the component reader parse the text. It then asks the data service for an "IPM.Contact"
 * item and walks the parsed properties, passing each one by its upper-cased name to a ParseType_
 * handler. The handlers split structured values on ';' and write their non-empty parts through the
 * SetProperty helpers. The shared assignedProperties_ set records which slots are already filled,
 * so repeated TEL, ADR and EMAIL entries move on to a second or third slot or are dropped instead
 * of overwriting. Property names with no handler, and properties with empty values, are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brametra.DataAccess.Common.ConversionAlgorithms
{
    /// <summary>
    /// Keeps the item, reader and slot set in instance fields that every handler reads, so a
    /// conversion's state lives on the instance between the start and end of Convert.
    /// </summary>
    class vCardToContact
    {
        /// <summary>
        /// The contact being filled; it is null when CreateItem returns null, and then no handler
        /// runs and Convert returns null.
        /// </summary>
        BrametraItem item_;
        /// <summary>
        /// Reused on each call; Convert clears it before Read so that properties from an earlier
        /// card do not carry over.
        /// </summary>
        vCardReader.vCardComponentReader cr_ = new vCardReader.vCardComponentReader();
        /// <summary>
        /// Records only the slots that handlers test before writing; HomeAddressCity,
        /// BusinessAddressCity and OtherAddressCity each stand as the marker for a whole address
        /// block.
        /// </summary>
        HashSet<BrametraPropertyDefinition> assignedProperties_ = new HashSet<BrametraPropertyDefinition>();

        public BrametraItem Convert(BrametraDataService dataService, string vCard)
        {
            // Without this reset a second Convert would treat Email1, HomePhone and so on as
            // taken, and push the new card's values into later slots or drop them.
            assignedProperties_.Clear();
            cr_.Clear();
            cr_.Read(vCard);
            // Parsing happens before the item exists, so a card that fails to parse is read before
            // any item is requested.
            item_ = dataService.CreateItem("IPM.Contact");
            if (item_ != null) { SetItemProperties(); }
            return item_;
        }

        private void SetItemProperties()
        {
            // Properties are handled in document order, so the first TEL;HOME takes HomePhone and
            // the second takes HomePhone2.
            foreach(vCardReader.vCardPropertyReader prop in cr_.Properties)
            {
                // Because empty values stop here, every handler can call Split or Contains on a
                // non-empty Value.
                if (!String.IsNullOrEmpty(prop.Value))
                {
                    // Names are upper-cased, so "tel" and "TEL" reach the same handler.
                    switch (prop.Name.ToUpper())
                    {
                        case "N":
                            ParseType_N(prop);
                            break;
                        case "FN":
                            ParseType_FN(prop);
                            break;
                        case "NICKNAME":
                            ParseType_NICKNAME(prop);
                            break;
                        case "ORG":
                            ParseType_ORG(prop);
                            break;
                        case "TITLE":
                            ParseType_TITLE(prop);
                            break;
                        case "NOTE":
                            ParseType_NOTE(prop);
                            break;
                        case "TEL":
                            ParseType_TEL(prop);
                            break;
                        case "ADR":
                            ParseType_ADR(prop);
                            break;
                        case "URL":
                            ParseType_URL(prop);
                            break;
                        case "FBURL":
                            ParseType_FBURL(prop);
                            break;
                        case "ROLE":
                            ParseType_ROLE(prop);
                            break;
                        case "BDAY":
                            ParseType_BDAY(prop);
                            break;
                        case "X-MS-ANNIVERSARY":
                            ParseType_X_MS_ANNIVERSARY(prop);
                            break;
                        case "X-MS-TEL":
                            ParseType_X_MS_TEL(prop);
                            break;
                        case "EMAIL":
                            ParseType_EMAIL(prop);
                            break;
                        case "X-MS-IMADDRESS":
                            ParseType_X_MS_IMADDRESS(prop);
                            break;
                        case "X-MS-MANAGER":
                            ParseType_X_MS_MANAGER(prop);
                            break;
                        case "X-MS-ASSISTANT":
                            ParseType_X_MS_ASSISTANT(prop);
                            break;
                        case "X-MS-SPOUSE":
                            ParseType_X_MS_SPOUSE(prop);
                            break;
                        case "PHOTO":
                            ParseType_PHOTO(prop);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// N holds family;given;additional;prefix;suffix, so "Doe;John;Q;Dr.;Jr." sets Surname Doe,
        /// GivenName John, MiddleName Q, DisplayNamePrefix Dr. and Generation Jr.
        /// </summary>
        private void ParseType_N(vCardReader.vCardPropertyReader prop)
        {
            string[] values = prop.Value.Split(';');
            SetProperty(values, 0, BrametraContactSchema.Surname);
            SetProperty(values, 1, BrametraContactSchema.GivenName);
            SetProperty(values, 2, BrametraContactSchema.MiddleName);
            SetProperty(values, 3, BrametraContactSchema.DisplayNamePrefix);
            SetProperty(values, 4, BrametraContactSchema.Generation);
        }

        /// <summary>
        /// Index guard: "Doe;John" has only two parts, so indexes 2 to 4 are skipped rather than
        /// throwing.
        /// </summary>
        private void SetProperty(string[] values, int index, BrametraPropertyDefinition propertyDefinition)
        {
            if (values.Length > index)
            {
                SetProperty(propertyDefinition, values[index]);
            }
        }

        /// <summary>
        /// Empty parts, such as the middle of "Doe;;Q", are not written, so the item keeps whatever
        /// that property already held.
        /// </summary>
        private void SetProperty(BrametraPropertyDefinition propertyDefinition, string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                item_.SetProperty(propertyDefinition, value);
            }
        }

        private void ParseType_FN(vCardReader.vCardPropertyReader prop)
        {
            //This is a required property (i.e. we are guaranteed a value at this point).
            SetProperty(BrametraContactSchema.DisplayName, prop.Value);
        }

        private void ParseType_NICKNAME(vCardReader.vCardPropertyReader prop)
        {
            SetProperty(BrametraContactSchema.NickName, prop.Value);
        }

        /// <summary>
        /// "Acme;Sales" gives CompanyName Acme and Department Sales; any further organizational
        /// units are ignored.
        /// </summary>
        private void ParseType_ORG(vCardReader.vCardPropertyReader prop)
        {
            string[] values = prop.Value.Split(';');
            SetProperty(values, 0, BrametraContactSchema.CompanyName);
            SetProperty(values, 1, BrametraContactSchema.Department);
        }

        private void ParseType_TITLE(vCardReader.vCardPropertyReader prop)
        {
            SetProperty(BrametraContactSchema.JobTitle, prop.Value);
        }

        private void ParseType_NOTE(vCardReader.vCardPropertyReader prop)
        {
            // The body is set directly rather than through SetProperty, so a later NOTE replaces
            // an earlier one.
            item_.Body.PlainText = prop.Value;
        }

        /// <summary>
        /// Gathers flags from every parameter, then writes the number into one home, work or other
        /// slot. Cell, pager, car, ISDN and pref numbers are written as soon as their parameter is
        /// seen.
        /// </summary>
        private void ParseType_TEL(vCardReader.vCardPropertyReader prop)
        {
            bool homePhone, workPhone, faxPhone, otherPhone;
            homePhone = workPhone = faxPhone = false;
            // A TEL with no parameters is treated as an other number.
            otherPhone = (prop.Parameters.Count == 0);

            string val = null;
            foreach (vCardReader.vCardParameterReader param in prop.Parameters)
            {
                // The matches are substrings tested in this else-if order, so a single value such
                // as "home,cell" only marks home and never reaches the cell branch.
                val = param.Value.ToLower();
                if (val.Contains("home"))
                {
                    homePhone = true;
                }
                else if (val.Contains("work"))
                {
                    workPhone = true;
                }
                else if (val.Contains("cell"))
                {
                    // Continue skips the fax and voice checks for this parameter only. Later
                    // parameters still count, so TEL;CELL;HOME sets both MobilePhone and
                    // HomePhone.
                    SetProperty(BrametraContactSchema.MobilePhone, prop.Value);
                    continue;
                }
                else if (val.Contains("pager"))
                {
                    SetProperty(BrametraContactSchema.Pager, prop.Value);
                    continue;
                }
                else if (val.Contains("car"))
                {
                    SetProperty(BrametraContactSchema.CarPhone, prop.Value);
                    continue;
                }
                else if (val.Contains("isdn"))
                {
                    SetProperty(BrametraContactSchema.Isdn, prop.Value);
                    continue;
                }
                else if (val.Contains("pref"))
                {
                    // There is no continue here, so TEL;PREF;WORK sets PrimaryPhone and then still
                    // falls through to BusinessPhone below.
                    SetProperty(BrametraContactSchema.PrimaryPhone, prop.Value);
                }
                else if (val.Contains("msg") || val.Contains("video") || 
                         val.Contains("bbs") || val.Contains("modem"))
                {
                    //unmapped VPIM parameters that are generally determinable from the phone number
                    if (!assignedProperties_.Contains(BrametraContactSchema.OtherTelephone))
                    {
                        // OtherTelephone is shared with the plain other-phone branch below, and
                        // whichever TEL reaches it first keeps it.
                        SetProperty(BrametraContactSchema.OtherTelephone, prop.Value);
                        assignedProperties_.Add(BrametraContactSchema.OtherTelephone);
                    }
                }
                // Fax is tested apart from the chain above, so TEL;WORK;FAX marks both work and
                // fax and ends in BusinessFax.
                if (val.Contains("fax"))
                {
                    faxPhone = true;
                }
                else if (val.Contains("voice") && prop.Parameters.Count == 1)
                {
                    // VOICE counts as other only when it is the sole parameter. TEL;VOICE becomes
                    // OtherTelephone, while TEL;VOICE;HOME stays a home number.
                    otherPhone = true;
                }
            }

            //Home phone
            if (homePhone)
            {
                // Home is checked before work, so TEL;HOME;WORK is stored as a home number. Fax
                // slots are not tracked, so a later home fax overwrites an earlier one.
                if (faxPhone)
                {
                    SetProperty(BrametraContactSchema.HomeFax, prop.Value);
                    return;
                }
                if (!assignedProperties_.Contains(BrametraContactSchema.HomePhone))
                {
                    SetProperty(BrametraContactSchema.HomePhone, prop.Value);
                    assignedProperties_.Add(BrametraContactSchema.HomePhone);
                    return;
                }
                // Once HomePhone and HomePhone2 are both taken, a third home number matches no
                // branch and is dropped.
                if (!assignedProperties_.Contains(BrametraContactSchema.HomePhone2))
                {
                    SetProperty(BrametraContactSchema.HomePhone2, prop.Value);
                    assignedProperties_.Add(BrametraContactSchema.HomePhone2);
                    return;
                }
            }
            //Work Phone
            else if (workPhone)
            {
                if (faxPhone)
                {
                    SetProperty(BrametraContactSchema.BusinessFax, prop.Value);
                    return;
                }
                if (!assignedProperties_.Contains(BrametraContactSchema.BusinessPhone))
                {
                    SetProperty(BrametraContactSchema.BusinessPhone, prop.Value);
                    assignedProperties_.Add(BrametraContactSchema.BusinessPhone);
                    return;
                }
                if (!assignedProperties_.Contains(BrametraContactSchema.BusinessPhone2))
                {
                    SetProperty(BrametraContactSchema.BusinessPhone2, prop.Value);
                    assignedProperties_.Add(BrametraContactSchema.BusinessPhone2);
                    return;
                }
            }
            else if (otherPhone)
            {
                // A third business number, or a second other number, is dropped in the same way.
                if (!assignedProperties_.Contains(BrametraContactSchema.OtherTelephone))
                {
                    SetProperty(BrametraContactSchema.OtherTelephone, prop.Value);
                    assignedProperties_.Add(BrametraContactSchema.OtherTelephone);
                }    
            }
        }

        private void ParseType_ADR(vCardReader.vCardPropertyReader prop)
        {
            // ADR parts run PO box;extended;street;city;region;postal code;country. Indexes 0 and
            // 1 are never read, so ";;1 Main St;Springfield;IL;62701;USA" fills street through
            // country.
            string[] values = prop.Value.Split(';');
            bool home, work, postal;
            home = postal = false;
            // Unlike TEL, an ADR with no parameters is filed as the business address.
            work = (prop.Parameters.Count == 0);
            string val = null;
            foreach (vCardReader.vCardParameterReader param in prop.Parameters)
            {
                val = param.Value.ToLower();
                // As in TEL, these are substring matches tested in order, so one value holding
                // both "home" and "postal" only marks home.
                if (val.Contains("home"))
                {
                    home = true;
                }
                else if (val.Contains("work"))
                {
                    work = true;
                }
                else if (val.Contains("dom") || val.Contains("postal")
                    || val.Contains("intl") || val.Contains("parcel"))
                {
                   postal = true;
                }
            }

            // Home wins over work, and work over postal, so each ADR fills at most one address
            // block.
            if (home)
            {
                // The city marker is recorded even when the city part is empty, so any second HOME
                // address is ignored entirely.
                if (assignedProperties_.Contains(BrametraContactSchema.HomeAddressCity)) { return; }
                SetProperty(values, 2, BrametraContactSchema.HomeAddressStreet);
                SetProperty(values, 3, BrametraContactSchema.HomeAddressCity);
                SetProperty(values, 4, BrametraContactSchema.HomeAddressState);
                SetProperty(values, 5, BrametraContactSchema.HomeAddressPostalCode);
                SetProperty(values, 6, BrametraContactSchema.HomeAddressCountryOrRegion);
                assignedProperties_.Add(BrametraContactSchema.HomeAddressCity);
                return;
            }
            if (work)
            {
                // The same single-block rule applies to business addresses, which also catch every
                // parameterless ADR.
                if (assignedProperties_.Contains(BrametraContactSchema.BusinessAddressCity)) { return; }
                SetProperty(values, 2, BrametraContactSchema.BusinessAddressStreet);
                SetProperty(values, 3, BrametraContactSchema.BusinessAddressCity);
                SetProperty(values, 4, BrametraContactSchema.BusinessAddressState);
                SetProperty(values, 5, BrametraContactSchema.BusinessAddressPostalCode);
                SetProperty(values, 6, BrametraContactSchema.BusinessAddressCountryOrRegion);
                assignedProperties_.Add(BrametraContactSchema.BusinessAddressCity);
                return;
            }
            if (postal)
            {
                // Postal-only addresses (dom, intl, parcel, postal) go to the other address block,
                // and the first one wins.
                if (assignedProperties_.Contains(BrametraContactSchema.OtherAddressCity)) { return; }
                SetProperty(values, 2, BrametraContactSchema.OtherAddressStreet);
                SetProperty(values, 3, BrametraContactSchema.OtherAddressCity);
                SetProperty(values, 4, BrametraContactSchema.OtherAddressState);
                SetProperty(values, 5, BrametraContactSchema.OtherAddressPostalCode);
                SetProperty(values, 6, BrametraContactSchema.OtherAddressCountryOrRegion);
                assignedProperties_.Add(BrametraContactSchema.OtherAddressCity);
                return;
            }
        }

        private void ParseType_URL(vCardReader.vCardPropertyReader prop)
        {
            // Every URL lands in BusinessHomePage, so the last URL in the card is the one kept.
            SetProperty(BrametraContactSchema.BusinessHomePage, prop.Value);
        }

        private void ParseType_FBURL(vCardReader.vCardPropertyReader prop)
        {
            SetProperty(BrametraContactSchema.FreeBusyLocation, prop.Value);
        }

        private void ParseType_ROLE(vCardReader.vCardPropertyReader prop)
        {
            SetProperty(BrametraContactSchema.Profession, prop.Value);
        }

        private void ParseType_BDAY(vCardReader.vCardPropertyReader prop)
        {
            try
            {
                // "19800307" and "1980-03-07" both give 7 March 1980. A value with a time, such as
                // "1980-03-07T00:00:00Z", fails ParseExact and leaves Birthday unset.
                DateTime value = ParseDateProperty(prop.Value);
                item_.SetProperty(BrametraContactSchema.Birthday, value);
            }
            catch { }          
        }

        /// <summary>
        /// Throws FormatException for any other form; both date handlers catch it so that one bad
        /// date does not stop the conversion.
        /// </summary>
        private DateTime ParseDateProperty(string value)
        {
            // Accepts eight digits with no separators or the dashed form such as "1980-03-07".
            return DateTime.ParseExact(value, new string[] { "yyyyMMdd", "yyyy-MM-dd" },
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
        }

        private void ParseType_X_MS_ANNIVERSARY(vCardReader.vCardPropertyReader prop)
        {
            try
            {
                // Uses the same two formats as BDAY, and the empty catch also drops a failing
                // SetProperty.
                DateTime value = ParseDateProperty(prop.Value);
                item_.SetProperty(BrametraContactSchema.WeddingAnniversary, value);
            }
            catch { }  
        }

        private void ParseType_EMAIL(vCardReader.vCardPropertyReader prop)
        {
            // Only the first parameter decides the kind, and a bare EMAIL counts as internet.
            // EMAIL;PREF;INTERNET therefore uses "pref", and a first value such as "x400" matches
            // no case and drops the address.
            string type = "internet";
            if (prop.Parameters.Count > 0) { type = prop.Parameters[0].Value.ToLower(); }
            switch (type)
            {
                case "home":
                case "work":
                case "pref":
                case "internet":
                    // Up to three addresses fill Email1, Email2 and Email3 in card order, and a
                    // fourth is dropped.
                    if (!assignedProperties_.Contains(BrametraContactSchema.Email1EmailAddress))
                    {
                        SetProperty(BrametraContactSchema.Email1EmailAddress, prop.Value);
                        assignedProperties_.Add(BrametraContactSchema.Email1EmailAddress);
                    } 
                    else if (!assignedProperties_.Contains(BrametraContactSchema.Email2EmailAddress))
                    {
                        SetProperty(BrametraContactSchema.Email2EmailAddress, prop.Value);
                        assignedProperties_.Add(BrametraContactSchema.Email2EmailAddress);
                    }
                    else if (!assignedProperties_.Contains(BrametraContactSchema.Email3EmailAddress))
                    {
                        SetProperty(BrametraContactSchema.Email3EmailAddress, prop.Value);
                        assignedProperties_.Add(BrametraContactSchema.Email3EmailAddress);
                    }
                    break;
                case "tlx":
                    if (!assignedProperties_.Contains(BrametraContactSchema.Telex))
                    {
                        SetProperty(BrametraContactSchema.Telex, prop.Value);
                        assignedProperties_.Add(BrametraContactSchema.Telex);
                    } 
                    break;
                case "im":
                    // InstantMessagingAddress is shared with X-MS-IMADDRESS, which writes without
                    // checking and then marks the slot taken.
                    if (!assignedProperties_.Contains(BrametraContactSchema.InstantMessagingAddress))
                    {
                        SetProperty(BrametraContactSchema.InstantMessagingAddress, prop.Value);
                        assignedProperties_.Add(BrametraContactSchema.InstantMessagingAddress); 
                    }
                    break;
            }
        }

        private void ParseType_X_MS_IMADDRESS(vCardReader.vCardPropertyReader prop)
        { 
            // Unlike EMAIL;IM, this overwrites any earlier IM address. Because the slot is then
            // marked taken, a later EMAIL;IM is ignored.
            SetProperty(BrametraContactSchema.InstantMessagingAddress, prop.Value);
            assignedProperties_.Add(BrametraContactSchema.InstantMessagingAddress); 
        }

        /// <summary>
        /// Each parameter is upper-cased and matched by substring in a fixed order, and continue
        /// limits every parameter to one property. A value holding both ASSISTANT and CALLBACK sets
        /// only AssistantPhone, and a parameter that matches none sets nothing.
        /// </summary>
        private void ParseType_X_MS_TEL(vCardReader.vCardPropertyReader prop)
        {
            string val = null;
            foreach (vCardReader.vCardParameterReader param in prop.Parameters)
            {
                val = param.Value.ToUpper();
                if (val.Contains("ASSISTANT"))
                {
                    SetProperty(BrametraContactSchema.AssistantPhone, prop.Value);
                    continue;
                }
                if (val.Contains("CALLBACK"))
                {
                    SetProperty(BrametraContactSchema.Callback, prop.Value);
                    continue;
                }
                if (val.Contains("COMPANY"))
                {
                    SetProperty(BrametraContactSchema.CompanyMainPhone, prop.Value);
                    continue;
                }
                if (val.Contains("RADIO"))
                {
                    SetProperty(BrametraContactSchema.RadioPhone, prop.Value);
                    continue;
                }
                if (val.Contains("TTYTDD"))
                {
                    SetProperty(BrametraContactSchema.TtyTddPhone, prop.Value);
                    continue;
                }
            }
        }

        private void ParseType_X_MS_MANAGER(vCardReader.vCardPropertyReader prop)
        {
            SetProperty(BrametraContactSchema.Manager, prop.Value);
        }

        private void ParseType_X_MS_ASSISTANT(vCardReader.vCardPropertyReader prop)
        {
            SetProperty(BrametraContactSchema.AssistantName, prop.Value);
        }

        private void ParseType_X_MS_SPOUSE(vCardReader.vCardPropertyReader prop)
        {
             SetProperty(BrametraContactSchema.SpouseName, prop.Value);
        }

        /// <summary>
        /// Flags build up across parameters, and the decode runs inside the loop at each parameter
        /// once both TYPE=JPEG and an ENCODING of b or base64 have been seen, in either order.
        /// </summary>
        private void ParseType_PHOTO(vCardReader.vCardPropertyReader prop)
        {
            bool isBase64, isJpg;
            isBase64 = isJpg = false;

            string parameterValue = null;
            foreach (vCardReader.vCardParameterReader param in prop.Parameters)
            {
                // A parameter whose name or value is empty is skipped and cannot set either flag.
                if (String.IsNullOrEmpty(param.Name) || String.IsNullOrEmpty(param.Value)) { continue; }
                string paramName = param.Name.ToUpper();
                parameterValue = param.Value.ToLower();

                switch (paramName.ToUpper())
                {
                    case "TYPE":
                        // Only the exact value "jpeg" counts, so "jpg" or "image/jpeg" leave isJpg
                        // false and no picture is added.
                        if (parameterValue == "jpeg") { isJpg = true; }
                        break;
                    case "ENCODING":
                        if (parameterValue == "b" ||
                            parameterValue == "base64") { isBase64 = true; }
                        break;
                }

                if (isBase64 && isJpg)
                {
                    // Invalid Base64 leaves the contact without its picture, as the date parsers
                    // leave a bad date out.
                    byte[] bytes = null;
                    try
                    {
                        // The property value is taken as the whole Base64 payload.
                        bytes = System.Convert.FromBase64String(prop.Value);
                    }
                    catch (FormatException) { }
                    if (bytes != null)
                    {
                        // The picture goes onto the contact as a file attachment with the fixed
                        // name ContactPicture.jpg.
                        BrametraFileAttachment fi = new BrametraFileAttachment(item_);
                        fi.Content = bytes;
                        fi.Name = "ContactPicture.jpg";
                        item_.Attachments.AddAttachment(fi);
                    }
                }
            }
        }
    }
}
