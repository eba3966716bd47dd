/*
 * Looks a module up directly in a MySQL database: one query joins the module row with its flash
 * test results, newest test first, and only the first row is used to build a ModuleObj.
 */
using Apewer;
using Apewer.Source;
using System;

namespace Data
{
    internal class DataClientZN : DataClient
    {
        public override ModuleObj Get(string sn)
        {
            if (sn.IsEmpty()) throw new ArgumentNullException(nameof(sn), "未输入条码。");
            // Backslashes and single quotes are doubled so the barcode stays inside its quoted
            // literal; e.g. O'1 becomes O''1.
            var safeSn = sn.Replace("\\", "\\\\").Replace("'", "''");
            var sql =
@"
select
    m.module_id,
    'SHARK 590' as producttype,
    iv.test_datetime,
    iv.isc, iv.voc, iv.pmax, iv.vpm, iv.ipm, iv.ff
from lotbasis m
left join rt_eqp_flash iv on m.module_id = iv.module_id
left join df_wo_info wo on wo.workorder_id = m.workorder_id
left join df_bom_basic bom on bom.bomid = wo.bomid
where m.module_id = '" + safeSn + @"'
order by iv.test_datetime desc
";
            using (var db = new MySql(Config.DataClient?.ServerHost, "js_mes", "root", "<DB_PASSWORD>"))
            {
                using (var query = db.Query(sql))
                {
                    if (!query.Success) throw new SqlException(query);
                    // No matching row means the barcode is unknown, and this throws.
                    if (query.Rows < 1) throw new Exception($"条码【{sn}】不存在。");
                    var srModuleID = query.Text(0, "module_id") ?? "";
                    var srProductType = query.Text(0, "producttype") ?? "";
                    var srTestDateTime = query.DateTime(0, "test_datetime");
                    var srIsc = query.Double(0, "isc");
                    var srVoc = query.Double(0, "voc");
                    var srPmax = query.Double(0, "pmax");
                    var srVpm = query.Double(0, "vpm");
                    var srIpm = query.Double(0, "ipm");
                    var srFF = query.Double(0, "ff");
                    // Pmax is rounded to an int and cut down to a multiple of 5, which then
                    // replaces any *** in the product type; e.g. 593.6 rounds to 594 and becomes
                    // 590.
                    int pmax = Convert.ToInt32(srPmax); pmax = pmax - (pmax % 5);
                    var productType = srProductType.Replace("***", pmax.ToString());
                    // The cell date is taken as one month before the test date.
                    var cellDate = srTestDateTime.Value.AddMonths(-1);
                    // An FF below 1 is scaled to percent; e.g. 0.8 becomes 80.
                    if (srFF < 1) srFF *= 100;
                    return new ModuleObj
                    {
                        ModuleID = sn,
                        ProductType = productType,
                        ModuleDate = (DateTime)srTestDateTime,
                        CellDate = cellDate,
                        Pmax = srPmax,
                        Voc = srVoc,
                        Isc = srIsc,
                        Vpm = srVpm,
                        Ipm = srIpm,
                        FF = srFF,
                    };
                }
            }
        }
    }
}
