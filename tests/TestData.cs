using System;
using System.Collections.Generic;


namespace DataSource.Tests
{
    public class Person
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Region { get; set; }
        public string Team { get; set; }
        public int Age { get; set; }
    }

    /// <summary>
    /// The data of the issues, and data sources set up over it the way a caller sets them up.
    /// </summary>
    public static class TestData
    {
        public static Person P(int id, string name, string region, string team, int age)
        {
            return new Person { ID = id, Name = name, Region = region, Team = team, Age = age };
        }
    }
}
