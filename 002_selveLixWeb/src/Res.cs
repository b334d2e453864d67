/*
 * Looks up localized strings in the embedded resource set dalroTo.Resource1 of this class's
 * assembly, using the UI culture captured at construction.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace dalroTo
{
    class Res
    {
        CultureInfo cult;
        ResourceManager rm;

        public Res()
        {
            cult = CultureInfo.CurrentUICulture;
            rm = new ResourceManager("dalroTo.Resource1", GetType().Assembly);
        }

        public string RS(string rsString)
        {
            return rm.GetString(rsString, cult);
        }


    }
}
