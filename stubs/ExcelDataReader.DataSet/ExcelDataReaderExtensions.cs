// Stand-in for ExcelDataReader.DataSet, which NuGet does not serve here: the AsDataSet() extension
// that BulkEmailPage.LoadEmailsFromFile calls, reading the workbook through ExcelDataReader's own
// reader. Each sheet becomes a DataTable and each of its rows a DataRow of the cell values.
using System;
using System.Data;

namespace ExcelDataReader
{
    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader reader)
        {
            var dataSet = new DataSet();

            do
            {
                var table = new DataTable(reader.Name);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add("Column" + i, typeof(object));
                }

                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        values[i] = reader.GetValue(i) ?? DBNull.Value;
                    }
                    table.Rows.Add(values);
                }

                dataSet.Tables.Add(table);
            }
            while (reader.NextResult());

            return dataSet;
        }
    }
}
