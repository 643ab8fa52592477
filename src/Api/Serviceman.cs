/*
 * Plain data object holding a serviceman's numeric Id and Name.
 */
#region

using System;

#endregion

namespace Rallatro.Web.Api {
    public class Serviceman {
        public Int32 Id { get; set; }
        public String Name  { get; set; }
    }
}
