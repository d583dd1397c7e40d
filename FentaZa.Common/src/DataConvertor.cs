/*
 * Maps between typed object lists and DataTables by matching public property names to column
 * names. Going from a list, CreateTable builds the schema and each item fills one row. Going back,
 * the table's rows are walked and CreateItem builds each instance with the parameterless
 * constructor, then copies each column into the property of the same name. Null values cross as
 * DBNull in one direction and null in the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Data;

namespace FentaZa.Common
{
    public class DataConvertor
    {
        public static DataTable ConvertTo<T>(IList<T> list)
        {
            // Columns come from the same TypeDescriptor property collection used below, so every
            // property name has a matching column.
            DataTable result = CreateTable<T>();
            Type entryType = typeof(T);
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(entryType);
            foreach (T item in list)
            {
                DataRow row = result.NewRow();
                foreach (PropertyDescriptor prop in properties)
                    row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                result.Rows.Add(row);
            }
            return result;
        }
        public static IList<T> ConvertTo<T>(IList<DataRow> rows)
        {
            // A null rows argument gives null rather than an empty list, while an empty one gives
            // an empty list.
            IList<T> list = null;
            if (rows != null)
            {
                list = new List<T>();
                foreach (DataRow row in rows)
                {
                    T item = CreateItem<T>(row);
                    list.Add(item);
                }
            }
            return list;
        }
        public static IList<T> ConvertTo<T>(DataTable table)
        {
            if (table == null) return null;
            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow row in table.Rows) rows.Add(row);
            return ConvertTo<T>(rows);
        }
        public static T CreateItem<T>(DataRow row)
        {
            string columnName;
            T obj = default(T);
            if (row != null)
            {
                // T needs a public parameterless constructor. A null row returns default(T)
                // without creating an instance.
                obj = Activator.CreateInstance<T>();
                Type type = typeof(T);
                foreach (DataColumn column in row.Table.Columns)
                {
                    columnName = column.ColumnName;
                    // GetProperty matches case-sensitively, and a column without a matching
                    // property is ignored.
                    PropertyInfo prop = type.GetProperty(columnName);
                    if (prop != null)
                    {
                        try
                        {
                            object value = row[columnName].GetType() == typeof(DBNull) ? null : row[columnName];
                            if (prop.CanWrite)
                            {
                                if (prop.PropertyType.IsGenericType)
                                {
                                    Type genericTypeDefinition = prop.PropertyType.GetGenericTypeDefinition();
                                    if (genericTypeDefinition == typeof(Nullable<>))
                                    {
                                        // For Nullable<T> the value is converted to the underlying
                                        // type, so a decimal cell of 5 stored in an int? property
                                        // becomes 5. Other generic property types are left unset.
                                        prop.SetValue(obj, value == null ? null : Convert.ChangeType(value, Nullable.GetUnderlyingType(prop.PropertyType)), null);
                                    }
                                }
                                else
                                {
                                    // Non-generic properties get the raw cell value, so the column
                                    // type must already be assignable to the property type or
                                    // SetValue throws.
                                    prop.SetValue(obj, value, null);
                                }
                            }
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }
            }
            return obj;
        }
        public static DataTable CreateTable<T>()
        {
            Type entryType = typeof(T);
            DataTable result = new DataTable(entryType.Name);
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(entryType);
            foreach (PropertyDescriptor prop in properties)
                result.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            return result;
        }
    }
}
