using System;

namespace Infragistics.Win.DataVisualization.DataSource
{
    /// <summary>
    /// The properties of the rows, their types and the properties that make up the primary key.
    /// </summary>
    public interface IDataSourceSchema
    {
        string[] PropertyNames { get; }

        Type[] PropertyTypes { get; }

        string[] PrimaryKey { get; }
    }
}
