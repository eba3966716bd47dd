using System;

/// <summary>
/// 模块。
/// </summary>
public class ModuleObj
{
    /// <summary>
    /// 唯一标识。
    /// </summary>
    public string Identity { get; set; }

    /// <summary>
    /// EPC。
    /// </summary>
    public string Epc { get; set; }

    /// <summary>
    /// 条码。
    /// </summary>
    public string ModuleID { get; set; }

    /// <summary>
    /// 型号。
    /// </summary>
    public string ProductType { get; set; }

    /// <summary>
    /// 功率。
    /// </summary>
    public double Pmax { get; set; }

    /// <summary>
    /// 开路电压。
    /// </summary>
    public double Voc { get; set; }

    /// <summary>
    /// 短路电流。
    /// </summary>
    public double Isc { get; set; }

    /// <summary>
    /// 电压。
    /// </summary>
    public double Vpm { get; set; }

    /// <summary>
    /// 电流。
    /// </summary>
    public double Ipm { get; set; }

    /// <summary>
    /// 填充因子。
    /// </summary>
    public double FF { get; set; }

    /// <summary>
    /// EL 日期。
    /// </summary>
    public DateTime ModuleDate { get; set; }

    /// <summary>
    /// 电池片日期。
    /// </summary>
    public DateTime CellDate { get; set; }

    /// <summary>
    /// 配置 ID。
    /// </summary>
    public int CustomerConfigId { get; set; }

    /// <summary>
    /// 客户码。
    /// </summary>
    public string CustomerCode { get; set; }
}
