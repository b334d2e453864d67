/*
 * Keeps process-wide settings and environment checks for the navigation code in static members,
 * most computed on first read and then held in a static field. Configuration strings come from the
 * farm and web application property bags through GetPropertyValue, where a web application value
 * overrides a farm one. Site URL settings go one step further through GetSiteIDFromProperty and
 * are turned into site ID strings. Two of the strings name assemblies that are scanned for a type
 * implementing ISiteEnumerator, which the Create methods then instantiate, so each Has property
 * must be read before its Create method. The remaining members report license state, whether the
 * publishing assembly loads, whether the farm has several web front ends, a user level from
 * permission checks, and the URL inside a tree node link.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Administration;
using selveLix;
using System.Reflection;

namespace dalroTo
{
	internal class Static
	{

	#region Licensing
		
        /// <summary>
        /// When true, ValidLicense reports true without calling the license check.
        /// </summary>
        private static bool _WithoutLicense = false;
        public static string scriptversion      = "228";
        public static string version            = "1.24 Build 20170109";
    	public static string released           = "2015-03-31";
    	/// <summary>
    	/// Full name of the running assembly, read once when the class is first used.
    	/// </summary>
    	public static string applicationversion = Assembly.GetExecutingAssembly().FullName;
    	/// <summary>
    	/// Full assembly name that ServerAvailable tries to load; success means the publishing
    	/// feature is installed on this server.
    	/// </summary>
    	public static string SPPublishingAssembly = @"Microsoft.SharePoint.Publishing, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c";
		public static bool showevents = false;
    	private static bool _validlicense = false;
    	public static string Placeholder = "<a href=\"http://www.navtools-vendor.example/sharepoint-velteren/\" target=\"_blank\" >SharePoint VelteRen Evaluation Version</a>";

        #endregion

        #region serveravailability

        //1 = available, 0 = not available
        private static int _serveravailable = -1;
        public static bool ServerAvailable
        {
            get
            {
                // Negative one means not yet checked; the load is tried once per process and the
                // result is kept.
                if (_serveravailable == -1)
                {
                    try
                    {
                        // The load is reflection-only, so no code from the assembly runs; any
                        // failure, such as the assembly not being found, lands in the catch and
                        // counts as not available.
                        Assembly assem = Assembly.ReflectionOnlyLoad(SPPublishingAssembly);
                        _serveravailable = 1;
                    }
                    catch
                    {
                        _serveravailable = 0;
                    }
                }

                return _serveravailable == 1;
            }
        }

        #endregion

        #region multiple wfe

        private static int _wfecount = -1;
        public static bool MultipleWFE
        {
            get
            {
                // The count is taken once and cached; negative one marks it as not yet counted.
                if (_wfecount == -1)
                {
                    try
                    {
                        SPFarm f = SPFarm.Local;

                        SPServerCollection servers = f.Servers;
                        int cnt = 0;
                        foreach (SPServer s in servers)
                        {
                            if (s.Role == SPServerRole.WebFrontEnd)
                            {
                                cnt += 1;
                            }
                        }

                        // Example: three servers with the web front end role store 3 and the
                        // property returns true; zero or one stores 1 and it returns false.
                        if (cnt > 1)
                        {
                            _wfecount = cnt;
                        }
                        else
                        {
                            _wfecount = 1;
                        }

                    }
                    catch
                    {
                        // If the farm cannot be read, the code falls back to a single front end,
                        // so the property returns false.
                        _wfecount = 1;
                    }
                }

                return _wfecount > 1;
            }
        }

        #endregion

        #region configuration & sitemap properties

        /// <summary>
        /// The "init" sentinel tells GetPropertyValue the value has not been read yet; after the
        /// first read it holds the stored string, or an empty string if the property is absent.
        /// </summary>
        private static string _DisableJQuery = "init";
        public static string DisableJQuery
        {
            get
            {
                return GetPropertyValue(ref _DisableJQuery, "jalneraDisableJQuery");
            }
        }

        private static string _DisableJQueryUI = "init";
        public static string DisableJQueryUI
        {
            get
            {
                return GetPropertyValue(ref _DisableJQueryUI, "jalneraDisableJQueryUI");
            }
        }

        private static string _AllowElevatedConfigWrite = "init";
        public static string AllowElevatedConfigWrite
        {
            get
            {
                return GetPropertyValue(ref _AllowElevatedConfigWrite, "jalneraAllowElevatedConfigWrite");
            }
        }

        private static string _customsiteenumeratorfarm = "init";
        public static string CustomSiteEnumeratorFarm
        {
            get
            {
                return GetPropertyValue(ref _customsiteenumeratorfarm, "jalneraCustomSiteEnumeratorFarm");
            }
        }

        private static string _customsiteenumeratorapplication = "init";
        public static string CustomSiteEnumeratorApplication
        {
            get
            {
                return GetPropertyValue(ref _customsiteenumeratorapplication, "jalneraCustomSiteEnumeratorApplication");
            }
        }

        private static int _hascustomsiteenumeratorapplication = -1;
        public static bool HasCustomSiteEnumeratorApplication // cache the result        
        {
            get
            {
                // Negative one means not yet resolved. If the setting is empty, or no type matches
                // without an exception, the flag stays at negative one, and the scan runs again on
                // the next read.
                if (_hascustomsiteenumeratorapplication == -1)
                {
                    if (!String.IsNullOrEmpty(CustomSiteEnumeratorApplication))
                    {
                        try
                        {
                            // The setting holds an assembly name, which is loaded into the
                            // process.
                            customassemblyapplication = Assembly.Load(CustomSiteEnumeratorApplication);

                            // GetTypes throws if some types cannot be loaded, and the catch then
                            // records 0.
                            Type[] typelist = customassemblyapplication.GetTypes();
                            string resolver = typeof(selveLix.ISiteEnumerator).FullName;
                            if (typelist != null)
                            {
                                foreach (Type t in typelist)
                                {
                                    // The interface is matched by its full name. If several types
                                    // implement it, the last one found wins.
                                    if (t.GetInterface(resolver) != null)
                                    {
                                        customtypeapplication = t;
                                        _hascustomsiteenumeratorapplication = 1;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            _hascustomsiteenumeratorapplication = 0;
                        }
                    }
                }

                return _hascustomsiteenumeratorapplication == 1;
            }
        }

        public static object CreateCustomSiteEnumeratorApplication() // on demand creation
        {
            if (_hascustomsiteenumeratorapplication == 1)
            {
                // CreateInstance uses the type's parameterless constructor and returns a plain
                // object, which the caller must cast.
                return customassemblyapplication.CreateInstance(customtypeapplication.FullName);
            }
            return null;
        }

        private static Assembly customassemblyapplication;
        private static Type customtypeapplication;

        private static int _hascustomsiteenumeratorfarm = -1;
        public static bool HasCustomSiteEnumeratorFarm // cache the result        
        {
            get
            {
                // Same resolution as the application-level enumerator, but driven by the
                // farm-level setting and kept in its own fields.
                if (_hascustomsiteenumeratorfarm == -1)
                {
                    if (!String.IsNullOrEmpty(CustomSiteEnumeratorFarm))
                    {
                        try
                        {
                            customassemblyfarm = Assembly.Load(CustomSiteEnumeratorFarm);

                            Type[] typelist = customassemblyfarm.GetTypes();
                            string resolver = typeof(selveLix.ISiteEnumerator).FullName;
                            if (typelist != null)
                            {
                                foreach (Type t in typelist)
                                {
                                    if (t.GetInterface(resolver) != null)
                                    {
                                        customtypefarm = t;
                                        _hascustomsiteenumeratorfarm = 1;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            _hascustomsiteenumeratorfarm = 0;
                        }
                    }
                }

                return _hascustomsiteenumeratorfarm == 1;
            }
        }

        public static object CreateCustomSiteEnumeratorFarm() // on demand creation
        {
            if (_hascustomsiteenumeratorfarm == 1)
            {
                return customassemblyfarm.CreateInstance(customtypefarm.FullName);
            }
            return null;
        }

        private static Assembly customassemblyfarm;
        private static Type customtypefarm;


        private static string _globalconfigsiteid = "init";
        public static string GlobalConfigSiteID
        {
            get
            {
                // Example: a stored URL of an existing site becomes that site's ID as a string; a
                // URL that cannot be opened becomes an empty string.
                return GetSiteIDFromProperty(ref _globalconfigsiteid, "selveLixGlobalConfigSiteURL");
            }
        }

        private static string _globalmrusiteid = "init";
        public static string GlobalMRUSiteID
        {
            get
            {
                return GetSiteIDFromProperty(ref _globalmrusiteid, "selveLixGlobalMRUSiteURL");
            }
        }

        private static string _globalsortsiteid = "init";
        public static string GlobalSortSiteID
        {
            get
            {
                return GetSiteIDFromProperty(ref _globalsortsiteid, "selveLixGlobalSortSiteURL");
            }
        }

        private static string _globalfiltersiteid = "init";
        public static string GlobalFilterSiteID
        {
            get
            {
                return GetSiteIDFromProperty(ref _globalfiltersiteid, "selveLixGlobalFilterSiteURL");
            }
        }

        private static string GetSiteIDFromProperty(ref string prop, string propname)
        {
            if (prop == "init")
            {
                SPSecurity.CodeToRunElevated settingssite = null;

                // The local starts as "init" so that GetPropertyValue performs the lookup instead
                // of returning a cached value.
                string _prop = "init";
                _prop = GetPropertyValue(ref _prop, propname);

                if (!string.IsNullOrEmpty(_prop))
                {
                    if (settingssite == null)
                    {
                        settingssite = new SPSecurity.CodeToRunElevated(delegate ()
                        {
                            try
                            {
                                // Opening the site by its URL gives its ID. The site is disposed
                                // at once, because only the ID string is kept.
                                using (SPSite site = new SPSite(_prop))
                                {
                                    _prop = site.ID.ToString();
                                }
                            }
                            catch (Exception)
                            {
                                _prop = "";
                            }
                        });

                    }
                    // Elevation lets the site be opened whatever the current user's rights.
                    SPSecurity.RunWithElevatedPrivileges(settingssite);
                }
                // The result is cached even when empty, so a missing or bad URL is not looked up
                // again.
                prop = _prop;
            }
            return prop;
        }

        private static string GetPropertyValue(ref string prop, string propname)
        {
            if (prop == "init")
            {
                string _prop = "";

                SPSecurity.CodeToRunElevated settingssite = delegate ()
                {
                    SPFarm f = SPFarm.Local;
                    // The farm value is read first, so that a web application value with the same
                    // key, read next, replaces it.
                    if (f.Properties.ContainsKey(propname))
                    {
                        _prop = (string)f.Properties[propname];
                    }
                    
                    // This needs a current SharePoint request context, because the web application
                    // is taken from the request's site.
                    SPWebApplication app = SPContext.Current.Site.WebApplication;
                    if (app.Properties.ContainsKey(propname))
                    {
                        _prop = (string)app.Properties[propname];
                    }
                };

                // The delegate runs elevated so that the property bags can be read for any user.
                // It finishes before the captured value is copied out.
                SPSecurity.RunWithElevatedPrivileges(settingssite);
                prop = _prop;
            }

            return prop;

        }

        #endregion

        public static bool ValidLicense
        {
            get
            {
                // The flag makes the first check pass without the license call.
                if (_WithoutLicense)
                {
                    _validlicense = true;
                }

                // Once the check succeeds it is never repeated; a failed check is tried again on
                // every read.
                if (!_validlicense)
                {
                    _validlicense = Lic.LicValid("SHAREPOINTNAVTOOLS", released);
                }

                return _validlicense;
            }
        }

        public static int GetUserLevel(HttpContext context)
        {
            // The starting level comes from embedded data. Each of the two permission checks that
            // follow can replace it, and the last one that passes decides the result.
            int d = EmbeddedData.GetInt(5);

            if (SPControl.GetContextWeb(context).DoesUserHavePermissions((SPBasePermissions)(long)EmbeddedData.GetInt(6)))
                d = EmbeddedData.GetInt(4);

            // A user holding the permissions from this check gets level 1, whatever the earlier
            // check gave.
            if (SPControl.GetContextWeb(context).DoesUserHavePermissions((SPBasePermissions)(long)EmbeddedData.GetInt(10)))
                d = 1;

            return d;
        }

        // The url of a tree node's link: the quoted argument of a javascript: link, else the link;
        // serverRelative drops the scheme and host of an absolute url
        public static string ParseURLfromNode(string navigateUrl, bool serverRelative)
        {
            string url = navigateUrl;
            int start = url.IndexOf('\'');
            if (url.StartsWith("javascript:") && start > -1)
                url = url.Substring(start + 1, url.IndexOf('\'', start + 1) - start - 1);
            int host = url.IndexOf("://");
            if (serverRelative && host > -1)
                url = url.Substring(url.IndexOf('/', host + 3) > -1 ? url.IndexOf('/', host + 3) : url.Length);
            return url;
        }
    }
}
