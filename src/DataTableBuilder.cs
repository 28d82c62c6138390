/*
 * Turns a sequence of objects into DataTable rows by reflection: the public properties of the
 * first item's runtime type become columns, and every item, the first included, becomes one row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

/// <summary>
/// 객체 목록을 DataTable로 변환하는 클래스
/// </summary>
public sealed class DataTableBuilder
{
    public DataTableBuilder()
    {

    }

    /// <summary>
    /// 첫 항목의 속성으로 컬럼을 만들고 각 항목을 행으로 추가
    /// </summary>
    /// <param name="items">원본 목록</param>
    /// <param name="table">채울 DataTable</param>
    public static void FillTable<T>(IEnumerable<T> items, ref DataTable table)
    {
        Type columnType;
        PropertyInfo[] properties = null;

        if (items == null)
        {
            return;
        }

        foreach (T item in items)
        {
            if (properties == null)
            {
                // Columns are added to the given table as it is, so an existing column of the same
                // name throws; an empty sequence adds nothing.
                properties = item.GetType().GetProperties();
                foreach (PropertyInfo property in properties)
                {
                    columnType = property.PropertyType;
                    if (columnType.IsGenericType && columnType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        // DataColumn does not accept Nullable types, so an int? property becomes
                        // an int column.
                        columnType = columnType.GetGenericArguments()[0];
                    }
                    table.Columns.Add(new DataColumn(property.Name, columnType));
                }
            }

            DataRow row = table.NewRow();
            // Later items are read with the first item's properties, so they must be of that same
            // type.
            foreach (PropertyInfo property in properties)
            {
                object value = property.GetValue(item, null);
                row[property.Name] = value ?? DBNull.Value;
            }
            table.Rows.Add(row);
        }
    }
}
