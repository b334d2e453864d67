/*
 * Maps fixed numeric ids to the control names and display texts of a form. A caller passes an id
 * to LookupString and gets the string stored under it; the table is built once, when the class is
 * first used.
 */
using System.Collections.Generic;

namespace License_Manager
{
    // The names and texts of the form, by number
    public static class EncryptedResourceLoader
    {
        /// <summary>
        /// Ids are sparse and not in steps of one. The same text can sit under more than one id, as
        /// "Register" does under 21412 and 21801, so a text must be looked up by its id, not by its
        /// value.
        /// </summary>
        static readonly Dictionary<int, string> strings = new Dictionary<int, string>
        {
            { 21032, "lvLicenses" },
            { 21040, "buttonMailKeyrequest" },
            { 21048, "Request key" },
            { 21074, "Product" },
            { 21082, "imageList1.ImageStream" },
            { 21105, "license.png" },
            { 21138, "label3" },
            { 21145, "Select a license to see its details. Request key asks the\r\nlicense server again for the key of the selected license." },
            { 21292, "Environment" },
            { 21307, "tabPage3" },
            { 21327, "tbEnvironment" },
            { 21345, "License Manager" },
            { 21360, "$this.Icon" },
            { 21371, "Form1" },
            { 21381, "btnRemove" },
            { 21389, "pgLicenses" },
            { 21412, "Register" },
            { 21418, "linkLabel1" },
            { 21427, "tabPage1" },
            { 21469, "No license key yet? Purchase one online.\r\nThe address is also copied to the clipboard." },
            { 21793, "buttonLicense" },
            { 21801, "Register" },
            { 21811, "button2" },
            { 21819, "Close" },
            { 21825, "textBoxStatus" },
            { 21834, "tabControl1" },
            { 21842, "label2" },
            { 21849, "Status:" },
            { 21863, "Licenses" },
            { 21886, "tabPage2" },
            { 21965, "tbKey" },
            { 22006, "label1" },
            { 22013, "Enter the license key you received and press Register:" },
        };

        /// <summary>
        /// An id that is not in the table throws KeyNotFoundException rather than giving null.
        /// </summary>
        public static string LookupString(int id) { return strings[id]; }
    }
}
