using System.Collections.Generic;

namespace Pelvetro.WPF
{
    ///<Summary> A named test that TestBuilder puts in its list.</Summary>
    internal class SymTest
    {
        /// <summary>
        /// The name is fixed at construction and is all the test holds.
        /// </summary>
        public string Name { get; }

        public SymTest(string name)
        {
            Name = name;
        }
    }

    ///<Summary> The tests to be run, in order.</Summary>
    internal class SymTestList : List<SymTest>
    {
    }
}
