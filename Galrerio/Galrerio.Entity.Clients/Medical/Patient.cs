/*
 * Patient data passed with each scan; only the date of birth is nullable.
 */
using System;

namespace Galrerio.Entity.Clients.Medical
{
    public class Patient
    {
        public string Identifier { get; set; }
        public string PatientNo { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public DateTime? DateOfBirth { get; set; }
    }
}
