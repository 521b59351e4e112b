/*
 * Exception carrying only a message, used to signal a failed test.
 */
using System;
using System.Net.Http;

namespace DalleVik.Portable
{
    public class TestFailedException : Exception
    {
        public TestFailedException(string message) : base(message)
        {

        }
    }
}
