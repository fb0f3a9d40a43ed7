/*
 * Holds an exception's description text and a flag marking whether it was fatal.
 */
using System;

namespace LanteRex.MobileService.Shared.GoogleAnalytics.Classes
{
    public class ExceptionArgs
    {
        public String Description { get; set; }
        public Boolean IsFatal { get; set; }
    }
}
