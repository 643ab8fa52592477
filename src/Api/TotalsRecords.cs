/*
 * Data records for totals: a base record holds a resource kind and a timestamp, and the electric
 * record adds sixteen nullable double fields in four numbered groups.
 */
using System;

using Rallatro.Data;

namespace Rallatro.Web.Api
{
    public class MeasurePointTotalsRecord
    {
        public  ResourceKind ResourceKind { get; set; }
        public  DateTime DateTime { get; set; }
    }

    public class ElectricTotalsRecord : MeasurePointTotalsRecord
    {
        /// <summary>
        /// Every field is nullable, so any value in a group can be left empty.
        /// </summary>
        public double? Ap1;
        public double? An1;
        public double? Rp1;
        public double? Rn1;

        public double? Ap2;
        public double? An2;
        public double? Rp2; 
        public double? Rn2;

        public double? Ap3;
        public double? An3;
        public double? Rp3; 
        public double? Rn3;

        public double? Ap4;
        public double? An4;
        public double? Rp4; 
        public double? Rn4;
    }
}
