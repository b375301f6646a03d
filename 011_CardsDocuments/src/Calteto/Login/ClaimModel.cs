/*
 * Plain mutable claim carrying a type and value pair.
 */
using System;

namespace Calteto.Login
{
    public class ClaimModel : IClaimModel
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
