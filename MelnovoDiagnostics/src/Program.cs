/*
 * Entry point that hands control to PublisherTest.RunAllTests; command-line arguments are ignored.
 */
using System;

using Melnovo.Diagnostics;

namespace Melnovo.Diagnostics
{
    class Program
    {
        static void Main(String[] args)
        {
            Melnovo.Diagnostics.PublisherTest.RunAllTests();
        }
    }
}
