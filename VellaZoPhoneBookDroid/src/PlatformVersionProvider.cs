using Xamarin.Forms;
using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Droid
{
    public class PlatformVersionProvider : IPlatformVersionProvider
    {
        /// <summary>
        /// The installed package's version name.
        /// </summary>
        public string GetVersion()
        {
            return Forms.Context.PackageManager.GetPackageInfo(Forms.Context.PackageName, 0).VersionName;
        }

        /// <summary>
        /// The last part of the client certificate data.
        /// </summary>
        public string GetCertData()
        {
            return "iS4jVkgX3+mniaKbsBjtpiUd0g15wjcIPNsuNd/NcNN9bri+vM+peIzgTvEOXuoyqyOXpN5qTtKQoqfN3BsTdARFnGnqlPKOieyoa39QzWyj1/eRHMSEd9+lnUvZuxKHDxlu8MnZ1suUwjSPVsIF3FBfDb7cRBVWpiaujGp6UHh8UoXwtB7Su1kXY73iaSf/fmXOqzU7OGZytfK6bKuzD81uDN0VoVtRWZwAlCsz/lWBaZJkzsEtudiZmw1coZVDzN2oLwaOaZfgE/xgD4vwEt5PMHmhnywxubHtGhEic/NnPwHqujJrBzhYCuw+lpUOX+kbmPy5htillsqN42DytxnrOiYBvxKWOpIBL0fmi1ja7Mi4THPbY36GK33+oxDcl0zkiY/OkzpmRfaE5KMdnKcrHu++tQ9kowoBgZaA7oncSzjeA9CN24Wmj7xsO9ibIwEECb+vJlTejryj4dcLYNgV4wOZ0YHVD/9C7Pj4xUHi7ui7asCY9MiA8fTXqS9pZ2OyNLRorallq96I9SCJ/pRNn6dst3rLUsX9MC/v5QvYO/nbLxXJ4dVXGWOf+B131vkrYi7Ufhtsm9LkIUwXbqUDZWQWPY2Gk6w3s84BoFplHk3c3eFuwp+/BBzC3biex5/WRYCJxSURZw7fhfkHkLWRj2mBfpAgyQ4Tu9JRWlNGVE/pZO3Q92SQ5Fs/GvYe8OEXVXul0oiEFF9AfsqeMGrDR14LYZDRXIFChgnwq1b7hSrhkqIy9CODirFLAzqcCrcLOjzCidKpdjbr7DuD8uioq0C8xKn0oStAEVSe4sFPQQdRDGKY6RQQ9dtpP+BEfb8gP7hjQcYihEXFdE49Al2xXGP6BpVgau4F4JF7DfnVje6AzXlId6Wlanpa9AWb0SFNsm2UsvAIuloetgClGTHNsbGCjdQQk1oChdh5M84NlWVv+iQKm44FD9VQyFbOIN867PJa9WdTPOWW87QGR6mEvNSTqPUr4q9eivI9PmiLtS0bi/oC8g3krlf8kR1X8BFLO0ND2OTkja4LVu2kVs/SgxOE6kP5kkJwN8s8JYeTFYVp6xgGS/iBTBBDp8rFLKexIA89CPPhSBTLJLCbvR3ibWbhemHNcXiWvjMiWNQYKpZixr23ZWdt2FCH0p3uVqKAbHYgEUNFQ=";
        }
    }
}
