using ParameterStructure.EXCEL;
using SIMULTAN;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace ComponentBuilder.ViewNEW.ExcelTools
{
    /// <summary>
    /// This class provides methods calling the excel connector and returning errors occured in those methods.
    /// </summary>
    public static class ExcelCalls
    {
        private static (bool, string) ValidateRules(DataToExcelMapping _map_values, DataToExcelMapping _map_header)
        {
            // check output rule
            if (_map_values.Range.Z != _map_header.Range.Z)
                return (false, Lang.CM_EXCELTOOL_ERROR_OUTPUT_RULE_NOT_MATCHING_COLUMNS);
            return (true, null);
        }

        /// <summary>
        /// Retrieves the specified values and possible headers from an excel connector
        /// </summary>
        /// <param name="_connector"></param>
        /// <param name="_map_values"></param>
        /// <param name="_map_header"></param>
        /// <param name="values"></param>
        /// <param name="possible_header"></param>
        private static void RetrieveData(
            EXCELImportExport.ExcelConnector _connector,
            DataToExcelMapping _map_values,
            DataToExcelMapping _map_header,
            out List<List<double>> values,
            out List<List<string>> possible_header)
        {
            // check for null reference
            if (_map_values == null) throw new ArgumentNullException(nameof(_map_values));
            if (_map_header == null) throw new ArgumentNullException(nameof(_map_header));

            // check output rules
            var output_rule_ok = ValidateRules(_map_values, _map_header);
            // A mismatch is raised as a plain Exception carrying the localized message.
            if (!output_rule_ok.Item1)
                throw new Exception(output_rule_ok.Item2);

            // initialize values
            possible_header = new List<List<string>>();
            values = new List<List<double>>();

            // get header
            possible_header = _connector.GetValuesFrom<string>(_map_header.SheetName, (int)_map_header.Range.X, (int)_map_header.Range.Y, (int)_map_header.Range.Z,
                (int)_map_header.Range.W, true);

            // get values
            values = _connector.GetValuesFrom<double>(_map_values.SheetName, (int)_map_values.Range.X, (int)_map_values.Range.Y, (int)_map_values.Range.Z,
                (int)_map_values.Range.W, true);
        }

        /// <summary>
        /// Retrieves the specified values and possible headers from an excel connector
        /// </summary>
        /// <param name="_connector"></param>
        /// <param name="_map_values"></param>
        /// <param name="values"></param>
        /// <param name="possible_header"></param>
        private static void RetrieveData(
            EXCELImportExport.ExcelConnector _connector,
            DataToExcelMapping _map_values,
            out List<List<double>> values,
            out List<List<string>> possible_header)
        {
            // initialize values
            possible_header = new List<List<string>>();
            values = new List<List<double>>();

            // check if possible header rows are present
            if (_map_values.Range.Y < 3)
            {
                values = _connector.GetValuesFrom<double>(_map_values.SheetName, (int)_map_values.Range.X, (int)_map_values.Range.Y, (int)_map_values.Range.Z,
                    (int)_map_values.Range.W, true);
                return;
            }

            // build 2 row possible header
            var _header_dimensions = new Point4D(_map_values.Range.X, _map_values.Range.Y - 2, _map_values.Range.Z, 2);
            var _map_header = DataToExcelMapping.CreateEmpty(_map_values.SheetName, _header_dimensions);
            RetrieveData(_connector, _map_values, _map_header, out values, out possible_header);
        }
        /// <summary>
        /// Retrieves the specified values and possible headers from an excel connector
        /// </summary>
        /// <param name="connector"></param>
        /// <param name="map_values"></param>
        /// <param name="map_header"></param>
        /// <returns></returns>
        public static (List<List<string>> header, List<List<double>> values) RetrieveTableValues(
            EXCELImportExport.ExcelConnector connector,
            DataToExcelMapping map_values,
            DataToExcelMapping map_header = null)
        {
            List<List<string>> possible_header = new List<List<string>>();
            List<List<double>> values = new List<List<double>>();

            // With no explicit header mapping, a two-row header is guessed from the rows above the
            // values.
            if (map_header == null) RetrieveData(connector, map_values, out values, out possible_header);
            else RetrieveData(connector, map_values, map_header, out values, out possible_header);
            
            return (possible_header, values);
        }
    }
}
