using System;

namespace Solvira.PatientManager
{
    /// <summary>
    /// Parameter have sent malformed data, or unsuported data
    /// </summary>
    public class InvalidTypeException : Exception {
        /// <param name="message">Exception Message</param>
        public InvalidTypeException(string message) : base(message)
        {
        }
    }
}
