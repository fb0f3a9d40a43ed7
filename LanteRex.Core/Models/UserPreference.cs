/*
 * Names a preference and holds its integer-to-integer mappings; the class is visible only inside
 * this assembly.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LanteRex.Core.Models
{
    internal class UserPreference
    {
        public string Name { get; set; }
        public Dictionary<int, int> Mappings { get; set; }
    }
}
