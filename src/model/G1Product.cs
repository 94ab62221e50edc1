/*
 * Bindable model of one product's model name, hardware, program and data-group versions, supply
 * on/off durations and charger type and load state. Only Model raises PropertyChanged, through
 * DoNotify. Every other setter just stores the value, so a bound view is not told when those
 * properties change.
 */
using PetWaterPowerDock.common;

namespace PetWaterPowerDock.model
{
    internal class G1Product : NotifyBase
    {
        /// <summary>
        /// 产品型号。
        /// </summary>
        private string _Model;
        /// <summary>
        /// 硬件版本。
        /// </summary>
        private string _HwVer;
        /// <summary>
        /// 程序版本。
        /// </summary>
        private string _SwVer;
        /// <summary>
        /// 数据组版本。
        /// </summary>
        private string _VpVer;
        /// <summary>
        ///供电时长。
        /// </summary>
        private int _OnDuration;
        /// <summary>
        /// 断电时长。
        /// </summary>
        private int _OffDuration;
        /// <summary>
        /// 充电器类型。
        /// </summary>
        private int _PowerRole;
        /// <summary>
        /// 充电器负载状态。
        /// </summary>
        private int _InLoad;

        /// <summary>
        /// DoNotify receives "Model" here from CallerMemberName, since no name is passed.
        /// </summary>
        public string Model { get=>_Model;set { _Model = value;DoNotify(); } }
        public string HwVer { get=>_HwVer;set=>_HwVer= value; }
        public string VpVer { get=>_VpVer; set => _VpVer = value; }
        public string SwVer { get=>_SwVer;set =>_SwVer= value; }
        /// <summary>
        /// These ints are stored as given with no range check, so zero and negative values are kept
        /// unchanged.
        /// </summary>
        public int OnDuration { get=>_OnDuration; set => _OnDuration = value; }
        public int OffDuration { get=>_OffDuration;set => _OffDuration = value; }
        public int PowerRole { get =>_PowerRole; set => _PowerRole = value; }
        public int InLoad { get=>_InLoad;set => _InLoad = value; }
    }
}
