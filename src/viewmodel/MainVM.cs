/*
 * Holds the state of the dock's settings window. It offers commands to connect, read, save and
 * reboot, plus notifying properties that mirror the dock's inload mode, Type-C power role and
 * on/off timer. A UsbUartWorker it creates does the serial traffic and writes replies into Product
 * through the UI dispatcher. After a full read, the worker calls CheckParam, which turns Product
 * into the selection properties. Saving works the other way: it compares those selections with
 * Product and queues only the differing settings on the worker. The IsEnable* properties hold
 * button and panel state, and both this class and the worker change them.
 */
using System.IO.Ports;
using System.Threading;
using System.Windows;
using static G1Protocol.G1Protocol;
using PetWaterPowerDock.common;
using PetWaterPowerDock.model;
using PetWaterPowerDock.view;

namespace PetWaterPowerDock.viewmodel
{
    class MainVM : NotifyBase
    {
        /// <summary>
        /// Last values read from the dock. The worker fills its fields one reply at a time and
        /// CheckParam copies them into the selection properties. The save command compares against
        /// them so that unchanged settings are not sent.
        /// </summary>
        private G1Product _Product;
        /// <summary>
        /// Created at the end of the constructor and given this instance back through its MainVM
        /// property, so replies can update Product and the enable flags.
        /// </summary>
        private UsbUartWorker usbUartWorker;
        private string _Model;

        #region 页面跳转
        public CommandBase CloseWindowCommand { get; set; }
        public CommandBase ConnectDeviceCommand { get; set; }
        public CommandBase FetchDeviceParamCommand { get; set; }
        public CommandBase SaveDeviceParamCommand { get; set; }
        public CommandBase RebootDeviceCommand { get; set; }
        public CommandBase GotoTypecMasterPage { get; set; }
        public CommandBase GotoTypecSlavePage { get; set; }
        public CommandBase GotoUsbLoadPage { get; set; }

        /// <summary>
        /// Each page is created once in the constructor, and the Goto commands navigate to that
        /// same instance every time.
        /// </summary>
        public TypecMasterPage TypecMasterPage { set; get; }
        public TypecSlavePage TypecSlavePage { set; get; }
        public UsbLoadPage UsbLoadPage { set; get; }
        #endregion

        #region 产品参数
        /// <summary>
        /// Unlike the other properties here, this setter raises no change notification.
        /// </summary>
        public G1Product Product
        {
            set => _Product = value;
            get => _Product;
        }
        public string Model
        {
            set
            {
                _Model = value;
                DoNotify("Model");
            }
            get => _Model;
        }
        #region inload
        private int _useInloadValue;
        private bool _isRBInloadNone;
        private bool _isRBInloadSNK;
        private bool _isRBInloadDRP;
        private bool _isRBInloadALL;
        private string _InloadString;
        public int useInloadValue
        {
            set
            {
                _useInloadValue = value;
                DoNotify("useInloadValue");
            }
            get => _useInloadValue;
        }
        /// <summary>
        /// The four IsRBInload* flags form one radio choice. CheckParam sets exactly one of them
        /// true, and the save command tests them in the order None, SNK, DRP, ALL and acts on the
        /// first that is true.
        /// </summary>
        public bool IsRBInloadNone
        {
            set
            {
                _isRBInloadNone = value;
                DoNotify("IsRBInloadNone");
            }
            get => _isRBInloadNone;
        }
        public bool IsRBInloadSNK
        {
            set
            {
                _isRBInloadSNK = value;
                DoNotify("IsRBInloadSNK");
            }
            get => _isRBInloadSNK;
        }
        public bool IsRBInloadDRP
        {
            set
            {
                _isRBInloadDRP = value;
                DoNotify("IsRBInloadDRP");
            }
            get => _isRBInloadDRP;
        }
        public bool IsRBInloadALL
        {
            set
            {
                _isRBInloadALL = value;
                DoNotify("IsRBInloadALL");
            }
            get => _isRBInloadALL;
        }
        public string InloadString
        {
            set
            {
                _InloadString = value;
                DoNotify("InloadString");
            }
            get => _InloadString;    
        }
        #endregion
        #region TYpec
        private string _TypecString;
        private bool _isTypecDual;
        private bool _isTypecOnlySink;
        /// <summary>
        /// IsTypecDual and IsTypecOnlySink are set by CheckParam from the reported power role. The
        /// save command reads them to decide whether a role change is sent.
        /// </summary>
        public bool IsTypecDual
        {
            set
            {
                _isTypecDual = value;
                DoNotify("IsTypecDual");
            }
            get => _isTypecDual;
        }
        public bool IsTypecOnlySink
        {
            set
            {
                _isTypecOnlySink = value;
                DoNotify("IsTypecOnlySink");
            }
            get => _isTypecOnlySink;
        }
        public string TypecString
        {
            set
            {
                _TypecString = value;
                DoNotify("TypecString");
            }
            get => _TypecString;

        }
        #endregion
        #region Timer
        private bool _isUseTimer;
        private string _TimerString;
        private int _SelectOnDuration;
        private int _SelectOffDuration;
        /// <summary>
        /// Derived from the reported off duration rather than from a separate device value:
        /// CheckParam sets it true whenever OffDuration is nonzero.
        /// </summary>
        public bool IsUseTimer
        {
            set
            {
                _isUseTimer = value;
                DoNotify("IsUseTimer");
            }
            get => _isUseTimer;
        }
        public string TimerString
        {
            set
            {
                _TimerString = value;
                DoNotify("TimerString");
            }
            get => _TimerString;
        }
        public int SelectOnDuration
        {
            set
            {
                _SelectOnDuration = value;
                DoNotify("SelectOnDuration");
            }
            get => _SelectOnDuration;
        }

        public int SelectOffDuration
        {
            set
            {
                _SelectOffDuration = value;
                DoNotify("SelectOffDuration");
            }
            get => _SelectOffDuration;
        }
        
        #endregion

        #endregion

        #region 可用性禁用性
        /// <summary>
        /// Connect starts enabled and is turned off once a device is found; the get, set and reboot
        /// controls start disabled and are turned on at that same moment.
        /// </summary>
        private bool _IsEnableConnectControl;
        public bool IsEnableConnectControl
        {
            set
            {
                _IsEnableConnectControl = value;
                DoNotify("IsEnableConnectControl");
            }
            get => _IsEnableConnectControl;
        }

        private bool _IsEnableGetParamControl;
        public bool IsEnableGetParamControl
        {
            set
            {
                _IsEnableGetParamControl = value;
                DoNotify("IsEnableGetParamControl");
            }
            get => _IsEnableGetParamControl;
        }

        private bool _IsEnableSetParamControl;
        public bool IsEnableSetParamControl
        {
            set
            {
                _IsEnableSetParamControl = value;
                DoNotify("IsEnableSetParamControl");
            }
            get => _IsEnableSetParamControl;
        }

        private bool _IsEnableRebootControl;
        public bool IsEnableRebootControl
        {
            set
            {
                _IsEnableRebootControl = value;
                DoNotify("IsEnableRebootControl");
            }
            get => _IsEnableRebootControl;
        }

        /// <summary>
        /// The loading bar and panel flags are switched as a pair in opposite directions. Each
        /// device operation shows the bar and locks the panel, and the worker reverses both when a
        /// sequence ends, a reboot reply arrives or the wait for a reply times out.
        /// </summary>
        private bool _IsEnableLodingBarControl;
        public bool IsEnableLodingBarControl
        {
            set
            {
                _IsEnableLodingBarControl = value;
                DoNotify("IsEnableLodingBarControl");
            }
            get => _IsEnableLodingBarControl;
        }

        private bool _IsEnablePanelControl;
        public bool IsEnablePanelControl
        {
            set
            {
                _IsEnablePanelControl = value;
                DoNotify("IsEnablePanelControl");
            }
            get => _IsEnablePanelControl;
        }
        #endregion
        /// <summary>
        /// Copies the values in Product into the properties that raise change notifications. The
        /// worker queues it on the UI thread when a full read has no requests left, so Product
        /// holds that read's replies by then.
        /// </summary>
        public void CheckParam()
        {
            this.Model = this._Product.Model;
            //Check the inload mode
            if (this._Product.InLoad == (int)INLOAD_MODE.INLOAD_MODE_OFF)
            {
                InloadString = "不使用内置负载";
                IsRBInloadNone = true;
                IsRBInloadSNK = false;
                IsRBInloadDRP = false;
                IsRBInloadALL = false;
            }
            else if (this._Product.InLoad == (int)INLOAD_MODE.INLOAD_MODE_SNK_EN)
            {
                InloadString = "使用内置负载";
                IsRBInloadNone = false;
                IsRBInloadSNK = true;
                IsRBInloadDRP = false;
                IsRBInloadALL = false;
            }
            else if (this._Product.InLoad == (int)INLOAD_MODE.INLOAD_MODE_DRP_EN)
            {
                InloadString = "使用内置负载";
                IsRBInloadNone = false;
                IsRBInloadSNK = false;
                IsRBInloadDRP = true;
                IsRBInloadALL = false;
            }
            else
            {
                // Every value other than OFF, SNK_EN and DRP_EN lands here, including a value that
                // matches none of the modes, so ALL is selected for it.
                InloadString = "使用内置负载";
                IsRBInloadNone = false;
                IsRBInloadSNK = false;
                IsRBInloadDRP = false;
                IsRBInloadALL = true;
            }

            //Process the power role
            if (this._Product.PowerRole == (int)TC_MODE.TC_MODE_DRP)
            {
                // Only DRP and SNK are handled; any other reported role leaves TypecString and
                // both Type-C flags as they were before the call.
                TypecString = "输入输出";
                IsTypecDual = true;
                IsTypecOnlySink = false;
            }
            else if (this._Product.PowerRole == (int)TC_MODE.TC_MODE_SNK)
            {
                TypecString = "仅输入";
                IsTypecDual = false;
                IsTypecOnlySink = true;
            }

            // An off duration of 0 stands for the timer being unused. For example, OnDuration 10
            // with OffDuration 5 gives timer on, while 10 with 0 gives timer off.
            if (this._Product.OffDuration == 0)
            {
                TimerString = "不使用定时";
                IsUseTimer = false;
            }
            else
            {
                TimerString = "使用定时";
                IsUseTimer = true;
            }

            SelectOnDuration = _Product.OnDuration;
            SelectOffDuration = _Product.OffDuration;
        }
        /// <summary>
        /// Builds all commands first and the worker last. The lambdas read usbUartWorker only when
        /// they run, by which time the constructor has assigned it.
        /// </summary>
        public MainVM()
        {
            this.CloseWindowCommand = new CommandBase();
            // The command parameter is expected to be the window to close; the as-cast gives null
            // for anything else.
            this.CloseWindowCommand.DoExcute =
                (ob) =>
                {
                    (ob as Window).Close();
                };
            this.CloseWindowCommand.DoCanExcute = (ob) => { return true; };

            this.GotoTypecMasterPage = new CommandBase();
            this.GotoTypecSlavePage = new CommandBase();
            this.GotoUsbLoadPage = new CommandBase();

            this.TypecMasterPage = new TypecMasterPage();
            this.TypecSlavePage = new TypecSlavePage();
            this.UsbLoadPage = new UsbLoadPage();


            // Each Goto command expects the target Frame as its parameter and navigates it to the
            // matching page instance.
            this.GotoTypecMasterPage.DoExcute = (ob) => { (ob as System.Windows.Controls.Frame).Navigate(this.TypecMasterPage); };
            this.GotoTypecMasterPage.DoCanExcute = (ob) => { return true; };

            this.GotoTypecSlavePage.DoExcute = (ob) => { (ob as System.Windows.Controls.Frame).Navigate(this.TypecSlavePage); };
            this.GotoTypecSlavePage.DoCanExcute = (ob) => { return true; };

            this.GotoUsbLoadPage.DoExcute = (ob) => { (ob as System.Windows.Controls.Frame).Navigate(this.UsbLoadPage); };
            this.GotoUsbLoadPage.DoCanExcute = (ob) => { return true; };

            #region 操作设备
            this.ConnectDeviceCommand = new CommandBase();
            // If no device with the worker's IDs is found, nothing changes. Otherwise the controls
            // switch to the connected state and a full read starts at once, with the panel locked
            // until the worker finishes or gives up.
            this.ConnectDeviceCommand.DoExcute += (ob) => {
                if (usbUartWorker.FindTheUsb())
                {
                    this.IsEnableConnectControl = false;
                    this.IsEnableGetParamControl = true;
                    this.IsEnableSetParamControl = true;
                    this.IsEnableRebootControl = true;
                    this.IsEnablePanelControl = false;
                    this.IsEnableLodingBarControl = true; 
                    this.usbUartWorker.RequstAllParam();
                }               
            };
            this.ConnectDeviceCommand.DoCanExcute += (ob) => { return true; };

            this.FetchDeviceParamCommand = new CommandBase();
            this.FetchDeviceParamCommand.DoExcute += (ob) => {
                this.IsEnablePanelControl = false;
                this.IsEnableLodingBarControl = true;
                this.usbUartWorker.RequstAllParam(); };
            this.FetchDeviceParamCommand.DoCanExcute += (ob) => { return true; };

            this.SaveDeviceParamCommand = new CommandBase();
            // Queues only the settings that differ from Product, in the order inload, power role,
            // durations. RequstSetCommit then writes the first of them, and the worker sends each
            // following one after the previous reply.
            this.SaveDeviceParamCommand.DoExcute += (ob) => {
                
                this.IsEnablePanelControl = false;
                this.IsEnableLodingBarControl = true;
                if (this.IsRBInloadNone)
                {
                    if(this._Product.InLoad != (int)INLOAD_MODE.INLOAD_MODE_OFF)
                    {
                        usbUartWorker.RequstSetInload(INLOAD_MODE.INLOAD_MODE_OFF);
                    }
                }
                else if (this.IsRBInloadSNK)
                {
                    if (this._Product.InLoad != (int)INLOAD_MODE.INLOAD_MODE_SNK_EN)
                    {
                        usbUartWorker.RequstSetInload(INLOAD_MODE.INLOAD_MODE_SNK_EN);
                    }
                }
                else if(this.IsRBInloadDRP)
                {
                    if (this._Product.InLoad != (int)INLOAD_MODE.INLOAD_MODE_DRP_EN)
                    {
                        usbUartWorker.RequstSetInload(INLOAD_MODE.INLOAD_MODE_DRP_EN);
                    }
                }
                else if(this.IsRBInloadALL)
                {
                    if(this._Product.InLoad != (int)INLOAD_MODE.INLOAD_MODE_ALL_EN)
                    {
                        usbUartWorker.RequstSetInload(INLOAD_MODE.INLOAD_MODE_ALL_EN);
                    }
                }

                // When the dock reports sink, only a switch to dual is sent. For any other reported
                // role, selecting sink sends a sink command even if the dock may already be in
                // sink mode.
                if(this._Product.PowerRole == (int)TC_MODE.TC_MODE_SNK)
                {
                    if(this.IsTypecDual)
                    {
                        usbUartWorker.RequstSetPowerRole(TC_MODE.TC_MODE_DRP);
                    }
                }
                else if(this.IsTypecOnlySink)
                {
                    usbUartWorker.RequstSetPowerRole(TC_MODE.TC_MODE_SNK);
                }

                if(this.IsUseTimer)
                {
                    // CheckParam would read an off duration of 0 back as timer off, so with the
                    // timer on it is replaced by 5. Example: on 10 and off 0 are selected while
                    // the dock reports 10 and 5; off becomes 5, both match Product and nothing is
                    // queued.
                    if(this.SelectOffDuration == 0)
                    {
                        this.SelectOffDuration = 5;
                    }

                    if(this._Product.OnDuration != this.SelectOnDuration || this._Product.OffDuration != this.SelectOffDuration)
                    {
                        usbUartWorker.RequstSetDuration(this.SelectOnDuration, this.SelectOffDuration);
                    }
                }
                else
                {
                    // Turning the timer off sends the current on duration with an off duration of
                    // 0, and only when the dock currently reports a nonzero off duration.
                    if(this._Product.OffDuration != 0)
                    {
                        this.SelectOffDuration = 0;
                        usbUartWorker.RequstSetDuration(this.SelectOnDuration, this.SelectOffDuration);
                    }
                }

                // False means nothing was queued, so no reply will arrive to unlock the panel; it
                // is unlocked here instead. Example: saving with every selection equal to Product.
                if(!usbUartWorker.RequstSetCommit())
                {
                    this.IsEnablePanelControl = true;
                    this.IsEnableLodingBarControl = false;
                }
            };
            this.SaveDeviceParamCommand.DoCanExcute += (ob) => { return true; };

            this.RebootDeviceCommand = new CommandBase();
            this.RebootDeviceCommand.DoExcute += (ob) =>
            {
                // Reboot is written at once; the panel stays locked until the worker parses a
                // reboot reply or the reply wait times out.
                this.IsEnablePanelControl = false;
                this.IsEnableLodingBarControl = true;
                this.usbUartWorker.RequstReboot();
            };
            this.RebootDeviceCommand.DoCanExcute += (ob) => { return true; };
            #endregion

            this._Product = new G1Product { Model = "", HwVer = "", SwVer = "", VpVer = "" };
            this._InloadString = "";
            this._TypecString = "";
            this._TimerString = "";
            this.usbUartWorker = new UsbUartWorker();
            this.usbUartWorker.MainVM = this;
            // Backing fields are set directly, raising no notifications: at start only Connect is
            // enabled, the panel is usable and the loading bar is off.
            this._IsEnableConnectControl = true;
            this._IsEnableRebootControl = false;
            this._IsEnableGetParamControl = false;
            this._IsEnableSetParamControl = false;
            this._IsEnableLodingBarControl = false;
            this._IsEnablePanelControl = true;
            // Default durations that stay in place until a full read overwrites them through
            // CheckParam.
            SelectOnDuration = 10;
            SelectOffDuration = 5;
        }
    }
}
