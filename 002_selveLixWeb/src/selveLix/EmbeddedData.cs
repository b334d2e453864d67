using System.Collections.Generic;
using Microsoft.SharePoint;

namespace selveLix
{
    // Numbers the enumerators and the user levels use
    static class EmbeddedData
    {
        static readonly Dictionary<int, int> values = new Dictionary<int, int>
        {
            { 0, 1 },                                         // one: a step, and true
            { 1, 0 },                                         // zero: the first index, and false
            { 2, (int)SPBasePermissions.Open },               // right to see a site
            { 4, 2 },                                         // user level: change
            { 5, 3 },                                         // user level: read
            { 6, (int)SPBasePermissions.EditListItems },      // right of the change level
            { 10, (int)SPBasePermissions.ManageWeb },         // right of the admin level (1)
        };

        public static int GetInt(int index)
        {
            return values[index];
        }
    }
}
