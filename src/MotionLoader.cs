/*
 * Brings up motion control when the loader runs. Load resolves the driver manager, config store,
 * cacher and machine context from the application container, then StartCard opens the card. The
 * card comes from the TcDriverManager bean, and the machine context is MachineLoader's Context as
 * it stands at that moment. Unload does nothing, so nothing here closes the card.
 */
using System.Linq;
using BRARAVEL.Api;
using BRARAVEL.Api.Beckhoff.Driver;
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Util;
using BRARAVEL.Api.Machine;
using BRARAVEL.Api.Motion;
using BRARAVEL.Api.Motion.Config;
using BRARAVEL.Api.Motion.Driver;
using BRARAVEL.Motion.Control;

namespace BRARAVEL.Motion;

public class MotionLoader : Loader
{
    /// <summary>
    /// 驱动管理器 
    /// </summary>
    private IMotionDriverManager _driverManager;

    private MotionConfigStore _motionConfigStore;
    private MotionCacher _motionCacher;
    private MachineCacher _machineConf;

    /// <summary>
    /// 运动控制卡驱动实现
    /// </summary>
    private IMotionDriver _motionCard;

    private short _cardCorrectionId;

    private string _cardUserData;

    public override string Name
    {
        get => nameof(MotionLoader);
    }

    public override Loader Load()
    {
        _driverManager = SpringApplicationContext.getBean<TcDriverManager>();
        _motionConfigStore = SpringApplicationContext.getBean<MotionConfigStore>();
        _motionCacher = SpringApplicationContext.getBean<MotionCacher>();
        _machineConf = SpringApplicationContext.getBean<MachineLoader>().Context;

        //启动控制卡
        StartCard();
        return this;
    }

    public override void Unload()
    {
        return;
    }

    /// <summary>
    /// Opens the card, hands the configured axes and analog channels to the machine context, then
    /// starts the data collector.
    /// </summary>
    private void StartCard()
    {
        _motionCard = _driverManager.GetControlDriver();
        _motionCard.InitBoard();
        _machineConf.TuningAxises = _motionCacher.LoadCachedAxes();
        // Makes one tuning AD value per analog output across all controllers, in controller order,
        // with its Index taken from SiteNo. Controllers with 2 and 1 outputs give 3 entries.
        _machineConf.TuningADValues = _motionConfigStore.GetMotionIOControllers().SelectMany(c => c.AoConfigurations)
            .Select(ao => new TuningADValue { Code = ao.Code, Index = ao.IO.SiteNo }).ToList();
        MotionDataCollector.Instance().Start();
    }
}
