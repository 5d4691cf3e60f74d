using System;

namespace Solvira.PatientManager
{
    /// <summary>
    /// Parameter have sent malformed data, or unsuported data
    /// </summary>
    public class InvalidParameterException : Exception
    {
        /// <param name="message">Exception Message</param>
        public InvalidParameterException(string message) : base(message)
        { }
    }
}
