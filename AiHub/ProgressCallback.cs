/*
 * Bindable progress reporter for operations made of named steps. A caller registers steps with
 * weights through SetStep, then reports a step's fraction with SetCurrentValue to replace the
 * running value or AddCurrentValue to add to it. The running value is divided by the sum of all
 * registered weights, scaled and clamped to 0–100, and published as ProgressValue. Reports for
 * unregistered step names are ignored. State and StateMessage have private setters and change only
 * through SetState and SetStateMessage.
 */
using Torlavex.UI.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AiHub;

/// <summary>
/// 进度回调
/// </summary>
public class ProgressCallback : UIVm
{
    /// <summary>
    /// Maps each step name to its weight times 100. Calling SetStep again with the same name
    /// overwrites the earlier weight.
    /// </summary>
    private readonly Dictionary<string, double> r_dic = [];

    private double _curValue = 0;
    private double _progressValue = 0;
    private string _stateMessage;
    private ProgressState _state;

    /// <summary>
    /// 进度条的值（范围：0-100）
    /// </summary>
    public double ProgressValue
    {
        get => _progressValue;
        private set => this.SetValue(ref _progressValue, value);
    }
    /// <summary>
    /// 状态消息
    /// </summary>
    public string StateMessage
    {
        get => _stateMessage;
        private set => this.SetValue(ref _stateMessage, value);
    }
    /// <summary>
    /// 状态
    /// </summary>
    public ProgressState State
    {
        get => _state;
        private set => this.SetValue(ref _state, value);
    }

    /// <summary>
    /// Clears steps, the running value, the message and the state. ProgressValue keeps its last
    /// value until the next SetCurrentValue or AddCurrentValue.
    /// </summary>
    internal void Reset()
    {
        r_dic.Clear();
        _curValue = 0;
        SetStateMessage(string.Empty);
        SetState(ProgressState.None);
    }

    /// <summary>
    /// 获取百分比总值
    /// </summary>
    /// <returns></returns>
    private double GetMaxValue()
    {
        return r_dic.Select(p => p.Value * 100).Sum();
    }

    /// <summary>
    /// 设置步骤
    /// </summary>
    /// <param name="step"></param>
    /// <param name="k"></param>
    internal void SetStep(string step, double k)
    {
        r_dic[step] = k * 100;
    }

    /// <summary>
    /// 设置当前值
    /// </summary>
    /// <param name="step">步骤名称</param>
    /// <param name="value">当前进度值，值域：0-1之间</param>
    internal void SetCurrentValue(string step, double value)
    {
        if (r_dic.TryGetValue(step, out var stepValue) == false)
        {
            return;
        }
        // Replaces the running value with this step's share alone, so any amount added earlier for
        // other steps is dropped.
        this._curValue = value * stepValue;
        var k = this._curValue / GetMaxValue() * 100;
        k = Math.Max(0.0, Math.Min(k, 100.0));
        this.ProgressValue = k;
    }

    /// <summary>
    /// 累加当前值
    /// </summary>
    /// <param name="step">步骤名称</param>
    /// <param name="value">累加的进度值，值域：0-1之间</param>
    internal void AddCurrentValue(string step, double value)
    {
        if (r_dic.TryGetValue(step, out var stepValue) == false)
        {
            return;
        }
        // Adds onto the running value, so repeated calls accumulate. The clamp below keeps the
        // published value within 0–100 even if the total overshoots.
        this._curValue += value * stepValue;
        var k = this._curValue / GetMaxValue() * 100;
        k = Math.Max(0.0, Math.Min(k, 100.0));
        this.ProgressValue = k;
    }

    internal void SetStateMessage(string value)
    {
        this.StateMessage = value;
    }

    internal void SetState(ProgressState state)
    {
        this.State = state;
    }
}
