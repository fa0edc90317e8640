using ElectricalDesigner.Core;
using System;
using System.Collections.Generic;

namespace ElectricalDesigner
{
    public static class CircuitGenerator
    {
        /// <summary>
        /// Builds count groups of phase circuits each, so count*phase in total, and returns an
        /// empty list when either is zero or negative.
        /// </summary>
        public static List<Circuit> Generate(int count, int phase, int start, string format, int groupStartNumber)
        {
            List<Circuit> circuits = new List<Circuit>();
            for (int j = 0; j < count; j++)
            {
                var num = start;

                for (int i = 0; i < phase; i++)
                {
                    var circuit = new Circuit();
                    // Every phase in a group shares num, e.g. start=1, format "{Number}-{Phase}",
                    // phase=3 gives "1-1", "1-2", "1-3".
                    circuit.Number = format.Replace("{Number}", num.ToString()).Replace("{Phase}", (i + 1).ToString());
                    // Groups are numbered one past groupStartNumber, so groupStartNumber=0 makes
                    // the first group 1.
                    circuit.Group = groupStartNumber + j + 1;
                    circuits.Add(circuit);
                }

                // Moving start on gives the next group the next number.
                start++;
            }

            return circuits;
        }
    }
}
