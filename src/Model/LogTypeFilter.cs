/*
 * Builds name and integer-value pairs from the members of the LogType enum.
 */
using System;
using System.Collections.Generic;

namespace EmsMobileApp.Model
{
    public class LogTypeFilter
    {
        public LogTypeFilter(string name, int value)
        {
            Name = name;
            Value = value;
        }
        public string Name { get; set; }
        public int Value { get; set; }

        /// <summary>
        /// Ignores this instance's Name and Value and returns one new entry per LogType member,
        /// ordered by value as Enum.GetValues returns them.
        /// </summary>
        public List<LogTypeFilter> GetFilterList()
        {
            var logTypeList = new List<LogTypeFilter>();
            foreach (var type in Enum.GetValues(typeof(LogType)))
            {
                logTypeList.Add(new LogTypeFilter(type.ToString(), (int)type));
            }

            return logTypeList;
        }
    }
}
