/*
 * Talks to the dock over a USB serial port found by vendor and product ID. A full read queues
 * seven get requests and a save queues up to three set requests; the caller writes only the first
 * of each. The DataReceived handler pairs incoming bytes with the oldest written request and hands
 * it to a background loop. That loop parses the reply, posts values into MainVM.Product on the UI
 * thread, writes the next queued request, and resends or drops requests left without a reply.
 * FindTheUsb must succeed before any Requst method, since the port stays null until then.
 */
using System.IO.Ports;
using System.Management;
using System;
using System.Windows;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Security.Policy;
using static G1Protocol.G1Protocol;

namespace PetWaterPowerDock.viewmodel
{
    class UsbUartWorker
    {
        /// <summary>
        /// Vendor and product ID of the USB device to look for; FindTheUsb only creates a port for
        /// a device reporting this pair.
        /// </summary>
        readonly UInt16 vid =  0x1a86;
        readonly UInt16 pid = 0x7523;
        /// <summary>
        /// Null until FindTheUsb finds the device. It is created there unopened, and each send path
        /// opens it if needed before writing.
        /// </summary>
        private SerialPort usbSeral;
        /// <summary>
        /// Runs WorkThreadEntry for the life of the process; as a background thread it does not
        /// keep the process alive on its own.
        /// </summary>
        private Thread workThread;
        /// <summary>
        /// Requests written to the port and waiting for a reply, oldest first. Each DataReceived
        /// event takes the head, so replies are matched to requests purely by arrival order.
        /// </summary>
        private ConcurrentQueue<UartRequest> requestProcessQueue = new ConcurrentQueue<UartRequest>();
        /// <summary>
        /// Requests whose reply bytes have been read, handed from the serial port's event thread to
        /// the worker loop. The concurrent queues let both threads use them without locks.
        /// </summary>
        private ConcurrentQueue<UartRequest> responeProcessQueue = new ConcurrentQueue<UartRequest>();
        /// <summary>
        /// Requests of a full read not yet written; the loop writes the next one each time a reply
        /// is handled.
        /// </summary>
        private ConcurrentQueue<UartRequest> requestGetParamQueue = new ConcurrentQueue<UartRequest>();
        /// <summary>
        /// Set requests queued by the RequstSet methods; nothing here is written until
        /// RequstSetCommit starts the sequence.
        /// </summary>
        private ConcurrentQueue<UartRequest> requestSetParamQueue = new ConcurrentQueue<UartRequest>();

        /// <summary>
        /// True while the matching sequence still has requests to send. Each is set just before its
        /// first write and cleared when its queue runs empty or the reply wait times out.
        /// </summary>
        private bool isGetAllParam = false;
        private bool isSetAllParam = false;

        /// <summary>
        /// Set by MainVM right after it creates this worker. The loop reads it only when a reply or
        /// timeout occurs, which needs a request written first.
        /// </summary>
        public MainVM MainVM { set; get; }
        /// <summary>
        /// One request-reply exchange: ws is how many bytes of wBuffer to write, and rs is how many
        /// reply bytes were read into rBuffer. Every request built here sets writeComplete before
        /// it is queued, and DataReceived only reads a reply for a request with that flag set.
        /// </summary>
        class UartRequest
        {
            public bool readComplete = false;
            public bool writeComplete = false;
            public int rs = 0;
            public int ws = 0;
            /// <summary>
            /// Both buffers are fixed at 32 bytes. Every protocol command copied into wBuffer must
            /// fit, or the copy loop throws; a reply is read into rBuffer up to its 32 bytes.
            /// </summary>
            public byte[] rBuffer = new byte[32];
            public byte[] wBuffer = new byte[32];
        }
        /// <summary>
        /// Starts the loop at once; until a request is written, it finds both queues empty and
        /// polls every 50 ms.
        /// </summary>
        public UsbUartWorker()
        {
            workThread = new Thread(WorkThreadEntry);
            workThread.IsBackground = true;
            workThread.Start();
        }
        /// <summary>
        /// Returns true without searching again once a port exists, and false only when the lookup
        /// returns null. Only the first device in the lookup result is used.
        /// </summary>
        public bool FindTheUsb()
        {
            if(usbSeral == null)
            {
                var usbInfos = PetWaterPowerDock.common.Ports.WhoUsbDevice(vid ,pid);
                if(usbInfos == null)
                {
                    return false;
                }
                // 包含 COMXX 和 串口信息，只获取COM编号  例如Prolific USB 转串口(COM4)
                String theCom = Regex.Replace(usbInfos[0].Name, "(.*\\()(.*)(\\).*)", "$2");
                // The greedy groups keep the text between the last opening parenthesis and the
                // closing one after it, so a name ending in (COM4) gives COM4; a name without
                // parentheses passes through unchanged. The port uses 115200 baud with
                // SerialPort's defaults of 8 data bits, no parity and one stop bit.
                usbSeral = new SerialPort(theCom,115200);
                usbSeral.DataReceived += UsbSeral_DataReceived;
                usbSeral.PinChanged += UsbSeral_PinChanged;
                usbSeral.ErrorReceived += UsbSeral_ErrorReceived;
                
            } 
            return true;
        }
        /// <summary>
        /// Starts a full read. It queues get requests for model, HwVer, SwVer, VpVer, durations,
        /// power role and inload in that order, then writes only the first. The loop writes each of
        /// the rest after a reply, and after the last one it calls CheckParam.
        /// </summary>
        public void RequstAllParam()
        {
            byte[] commaddtogetmodel = G1Protocol.G1Protocol.ProtoBufferGetModel;
            byte[] commaddtogethwver = G1Protocol.G1Protocol.ProtoBufferGetHwVer;
            byte[] commaddtogetswver = G1Protocol.G1Protocol.ProtoBufferGetSwVer;
            byte[] commaddtogetvpver = G1Protocol.G1Protocol.ProtoBufferGetVpVer;
            byte[] commaddtogetduration = G1Protocol.G1Protocol.ProtoBufferGetDuration;
            byte[] commaddtogetpowerrole = G1Protocol.G1Protocol.ProtoBufferGetPowerRole;
            byte[] commaddtogetinload = G1Protocol.G1Protocol.ProtoBufferGetInload;

            // Each protocol buffer is copied into the request's 32-byte wBuffer and ws records its
            // length, so only those bytes are written.
            UartRequest request = new UartRequest();
            request.writeComplete = true;
            request.ws = commaddtogetmodel.Length;
            for (int i = 0; i < request.ws; i++)
            {
                request.wBuffer[i] = commaddtogetmodel[i];
            }
            this.requestGetParamQueue.Enqueue(request);

            request = new UartRequest();
            request.writeComplete = true;
            request.ws = commaddtogethwver.Length;
            for (int i = 0; i < request.ws; i++)
            {
                request.wBuffer[i] = commaddtogethwver[i];
            }
            this.requestGetParamQueue.Enqueue(request);

            request = new UartRequest();
            request.writeComplete = true;
            request.ws = commaddtogetswver.Length;
            for (int i = 0; i < request.ws; i++)
            {
                request.wBuffer[i] = commaddtogetswver[i];
            }
            this.requestGetParamQueue.Enqueue(request);

            request = new UartRequest();
            request.writeComplete = true;
            request.ws = commaddtogetvpver.Length;
            for (int i = 0; i < request.ws; i++)
            {
                request.wBuffer[i] = commaddtogetvpver[i];
            }
            this.requestGetParamQueue.Enqueue(request);

            request = new UartRequest();
            request.writeComplete = true;
            request.ws = commaddtogetduration.Length;
            for (int i = 0; i < request.ws; i++)
            {
                request.wBuffer[i] = commaddtogetduration[i];
            }
            this.requestGetParamQueue.Enqueue(request);

            request = new UartRequest();
            request.writeComplete = true;
            request.ws = commaddtogetpowerrole.Length;
            for (int i = 0; i < request.ws; i++)
            {
                request.wBuffer[i] = commaddtogetpowerrole[i];
            }
            this.requestGetParamQueue.Enqueue(request);

            request = new UartRequest();
            request.writeComplete = true;
            request.ws = commaddtogetinload.Length;
            for (int i = 0; i < request.ws; i++)
            {
                request.wBuffer[i] = commaddtogetinload[i];
            }
            this.requestGetParamQueue.Enqueue(request);

            // Set before the first write so that the loop, on handling its reply, sends the next
            // request instead of stopping.
            this.isGetAllParam = true;

            try
            {
                if(usbSeral.IsOpen == false)
                {
                    usbSeral.Open();
                }

                // Takes the head of the queue, which is the model request when no earlier read is
                // still pending.
                this.requestGetParamQueue.TryDequeue(out var dqrequest);

                // The request is queued as waiting before it is written, so a reply that arrives
                // quickly already finds it in DataReceived.
                requestProcessQueue.Enqueue(dqrequest);
                usbSeral.Write(dqrequest.wBuffer, 0, dqrequest.ws);
            }
            catch(Exception)
            {
                // Any failure opening or writing the port shows a message and ends the process
                // with exit code 0.
                MessageBox.Show("app error in usb.");
                Environment.Exit(0);
                return;
            }

        }
        /// <summary>
        /// Writes the reboot command at once, outside both sequence queues; the loop unlocks the
        /// panel when a reply parses as a reboot reply.
        /// </summary>
        public void RequstReboot()
        {
            UartRequest request = new UartRequest();
            byte[] command = G1Protocol.G1Protocol.ProtoBufferReboot;
            request.writeComplete = true;
            request.ws = command.Length;
            for (int i = 0; i < request.ws; i++)
            {
                request.wBuffer[i] = command[i];
            }

            try
            {
                if (usbSeral.IsOpen == false)
                {
                    usbSeral.Open();
                }

                requestProcessQueue.Enqueue(request);

                usbSeral.Write(request.wBuffer, 0, request.ws);
            }
            catch (Exception)
            {
                MessageBox.Show("app error in usb.");
                Environment.Exit(0);
                return;
            }
        }
        /// <summary>
        /// Only queues the command; it is written when RequstSetCommit starts the set sequence or
        /// when the loop reaches it.
        /// </summary>
        public void RequstSetInload(INLOAD_MODE value)
        {
            byte[] command = G1Protocol.G1Protocol.ProtoBufferSetInload((byte)value);
            UartRequest request = new UartRequest();
            request.writeComplete = true;
            request.ws = command.Length;
            for (int i = 0; i < request.ws; i++)
            {
                request.wBuffer[i] = command[i];
            }

            this.requestSetParamQueue.Enqueue(request);

        }
        public void RequstSetPowerRole(TC_MODE role)
        {
            byte[] command = G1Protocol.G1Protocol.ProtoBufferSetPowerRole((byte)role);
            UartRequest request = new UartRequest();
            request.writeComplete = true;
            request.ws = command.Length;
            for (int i = 0; i < request.ws; i++)
            {
                request.wBuffer[i] = command[i];
            }

            this.requestSetParamQueue.Enqueue(request);
        }
        public void RequstSetDuration(int on,int off)
        {
            // Each duration is cast to a byte, keeping the low 8 bits: 10 stays 10, while 300
            // becomes 44.
            byte[] command = G1Protocol.G1Protocol.ProtoBufferSetDuration((byte)on, (byte)off);
            UartRequest request = new UartRequest();
            request.writeComplete = true;
            request.ws = command.Length;
            for (int i = 0; i < request.ws; i++)
            {
                request.wBuffer[i] = command[i];
            }

            this.requestSetParamQueue.Enqueue(request);
        }
        /// <summary>
        /// Writes the first queued set request and returns true. It returns false without writing
        /// when nothing was queued, which MainVM uses to unlock the panel itself.
        /// </summary>
        public bool RequstSetCommit()
        {
            if(!this.requestSetParamQueue.TryDequeue(out var dqrequest))
            {
                return false;
            }

            // Set before the write so that the loop sends the remaining set requests one per
            // reply.
            this.isSetAllParam = true;

            try
            {
                if (usbSeral.IsOpen == false)
                {
                    usbSeral.Open();
                }

                requestProcessQueue.Enqueue(dqrequest);
                usbSeral.Write(dqrequest.wBuffer, 0, dqrequest.ws);
            }
            catch (Exception)
            {
                MessageBox.Show("app error in usb.");
                Environment.Exit(0);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs on the port's event thread, not the UI thread. Each event consumes the oldest
        /// waiting request, reads the buffered bytes as its reply, and queues it for the loop.
        /// </summary>
        private void UsbSeral_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // When no request is waiting, nothing is read here and the incoming bytes stay in the
            // port's buffer.
            if (requestProcessQueue.TryDequeue(out UartRequest request))
            {
                if (request.writeComplete)
                {
                    // Reads what is buffered now, up to 32 bytes, as one reply. A reply split across
                    // two events is read as two separate replies, the second going to the next
                    // waiting request.
                    request.rs = Math.Min(usbSeral.BytesToRead, request.rBuffer.Length);
                    request.rs = usbSeral.Read(request.rBuffer, 0, request.rs);

                    request.readComplete = true;

                    responeProcessQueue.Enqueue(request);
                }
            }
        }
        private void UsbSeral_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {

        }

        private void UsbSeral_PinChanged(object sender, SerialPinChangedEventArgs e)
        {

        }
        /// <summary>
        /// Endless loop with two branches. When a reply is waiting, it is parsed and both sequences
        /// are advanced. Otherwise, while requests still wait for replies, a counter ticking about
        /// once a second drives a single resend and then a full reset.
        /// </summary>
        private void WorkThreadEntry()
        {
            // Idle ticks since the last reply while requests wait; reset on every reply and on
            // timeout.
            int timeoutforrssend = 0;

            while (true)
            {
                if (responeProcessQueue.TryDequeue(out var requestEntry))
                {
                    DKSYS type = DKSYS.DKSYS_REBOOT;
                    // The switch runs only when AnalsysBuffer accepts the reply; a rejected reply
                    // is otherwise ignored but still advances the sequences below.
                    if (G1Protocol.G1Protocol.AnalsysBuffer(ref type, requestEntry.rBuffer, requestEntry.rs))
                    {
                        Console.WriteLine("type = " + ((int)type).ToString());
                        switch (type)
                        {
                            case DKSYS.DKSYS_REBOOT:
                                {
                                    // A reply of this type ends the wait started by the reboot
                                    // command, unlocking the panel.
                                    Application.Current.Dispatcher.InvokeAsync(() =>
                                    {
                                        MainVM.IsEnablePanelControl = true;
                                        MainVM.IsEnableLodingBarControl = false;
                                    });
                                }
                                break;
                            case DKSYS.DKSYS_MODEL:
                                {
                                    string tmpstr = "";
                                    if (G1Protocol.G1Protocol.AnalsysBufferToGetModel(ref tmpstr, requestEntry.rBuffer, requestEntry.rs))
                                    {
                                        // Updates are posted to the UI thread through the
                                        // dispatcher rather than made from this loop's thread.
                                        Application.Current.Dispatcher.InvokeAsync(() =>
                                        {
                                            this.MainVM.Product.Model = tmpstr;
                                        });
                                    }
                                }
                                break;
                            case DKSYS.DKSYS_HW:
                                {
                                    string tmpstr = "";
                                    if (G1Protocol.G1Protocol.AnalsysBufferToGetHwVer(ref tmpstr, requestEntry.rBuffer, requestEntry.rs))
                                    {
                                        Application.Current.Dispatcher.InvokeAsync(() =>
                                        {
                                            this.MainVM.Product.HwVer = tmpstr;
                                        });
                                    }
                                }
                                break;
                            case DKSYS.DKSYS_SW:
                                {
                                    string tmpstr = "";
                                    if (G1Protocol.G1Protocol.AnalsysBufferToGetSwVer(ref tmpstr, requestEntry.rBuffer, requestEntry.rs))
                                    {
                                        Application.Current.Dispatcher.InvokeAsync(() =>
                                        {
                                            this.MainVM.Product.SwVer = tmpstr;
                                        });
                                    }
                                }
                                break;
                            case DKSYS.DKSYS_VP:
                                {
                                    string tmpstr = "";
                                    if (G1Protocol.G1Protocol.AnalsysBufferToGetVpVer(ref tmpstr, requestEntry.rBuffer, requestEntry.rs))
                                    {
                                        Application.Current.Dispatcher.InvokeAsync(() =>
                                        {
                                            this.MainVM.Product.VpVer = tmpstr;
                                        });
                                    }
                                }
                                break;

                            case DKSYS.DKSYS_TIMER_PARAM:
                                {
                                    // A reply that AnalsysIsSetBuffer recognizes as answering a
                                    // set command stores nothing, so Product keeps its earlier
                                    // value until the next full read.
                                    if (G1Protocol.G1Protocol.AnalsysIsSetBuffer(requestEntry.rBuffer, requestEntry.rs))
                                    {

                                    }
                                    else
                                    {
                                        // Only used when parsing succeeds; on failure Product is
                                        // left unchanged.
                                        int on_value = -1;
                                        int off_value = -1;

                                        if (G1Protocol.G1Protocol.AnalsysBufferToGetDuration(ref on_value, ref off_value, requestEntry.rBuffer, requestEntry.rs))
                                        {
                                            Application.Current.Dispatcher.InvokeAsync(() =>
                                            {
                                                this.MainVM.Product.OnDuration = on_value;
                                                this.MainVM.Product.OffDuration = off_value;
                                            });
                                        }
                                    }
                                }
                                break;
                            case DKSYS.DKSYS_TYPEC_MODE:
                                {
                                    if (G1Protocol.G1Protocol.AnalsysIsSetBuffer(requestEntry.rBuffer, requestEntry.rs))
                                    {

                                    }
                                    else
                                    {
                                        int role_value = -1;
                                        if (G1Protocol.G1Protocol.AnalsysBufferToGetPowerRole(ref role_value, requestEntry.rBuffer, requestEntry.rs))
                                        {
                                            Application.Current.Dispatcher.InvokeAsync(() =>
                                            {
                                                this.MainVM.Product.PowerRole = role_value;
                                            });
                                        }
                                    }
                                }
                                break;
                            case DKSYS.DKSYS_INLOAD_MODE:
                                {
                                    if (G1Protocol.G1Protocol.AnalsysIsSetBuffer(requestEntry.rBuffer, requestEntry.rs))
                                    {

                                    }
                                    else
                                    {
                                        int inload_value = -1;
                                        if (G1Protocol.G1Protocol.AnalsysBufferToGetInloadValue(ref inload_value, requestEntry.rBuffer, requestEntry.rs))
                                        {
                                            Application.Current.Dispatcher.InvokeAsync(() =>
                                            {
                                                Console.WriteLine("inload  = " + inload_value.ToString());
                                                this.MainVM.Product.InLoad = inload_value;
                                            });
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    // here to refresh sunsequent queue;
                    if (this.isGetAllParam)
                    {
                        // Each reply, whatever its type or whether it parsed, writes the next get
                        // request, so the seven requests go out one after another.
                        if(this.requestGetParamQueue.TryDequeue(out var dqrequest))
                        {
                            try
                            {
                                if (usbSeral.IsOpen == false)
                                {
                                    usbSeral.Open();
                                }

                                requestProcessQueue.Enqueue(dqrequest);
                                usbSeral.Write(dqrequest.wBuffer, 0, dqrequest.ws);
                            }
                            catch (Exception)
                            {
                                MessageBox.Show("app error in usb.");
                                Environment.Exit(0);
                                return;
                            }
                        }
                        else
                        {
                            // The read is finished. CheckParam is queued on the dispatcher after
                            // the value updates posted for earlier replies, and same-priority
                            // dispatcher operations run in the order posted, so it sees all of
                            // them.
                            this.isGetAllParam = false;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                this.MainVM.CheckParam();
                                MainVM.IsEnableLodingBarControl = false;
                                MainVM.IsEnablePanelControl = true;
                            });
                        }

                    }

                    // Checked for the same reply as the get sequence, so while both sequences are
                    // active one reply writes a request from each.
                    if (this.isSetAllParam)
                    {
                        if(this.requestSetParamQueue.TryDequeue(out var dqrequest))
                        {
                            try
                            {
                                if (usbSeral.IsOpen == false)
                                {
                                    usbSeral.Open();
                                }

                                requestProcessQueue.Enqueue(dqrequest);
                                usbSeral.Write(dqrequest.wBuffer, 0, dqrequest.ws);
                            }
                            catch (Exception)
                            {
                                MessageBox.Show("app error in usb.");
                                Environment.Exit(0);
                                return;
                            }
                        }
                        else
                        {
                            // Last set reply handled: the panel is unlocked, but Product is not
                            // re-read, so it still holds the values from before the save.
                            this.isSetAllParam = false;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                MainVM.IsEnableLodingBarControl = false;
                                MainVM.IsEnablePanelControl = true;
                            });
                        }

                    }
                    timeoutforrssend = 0;
                }
                else
                {
                    // The counter only advances while some written request is still waiting.
                    if (requestProcessQueue.Count != 0)
                    {
                        // After more than 20 ticks (about 21 seconds) without a reply, every
                        // waiting request and both sequences are dropped, and the panel unlocked.
                        if (timeoutforrssend > 20)
                        {
                            requestProcessQueue.Clear();
                            requestGetParamQueue.Clear();
                            requestSetParamQueue.Clear();
                            this.isGetAllParam = false;
                            this.isSetAllParam = false;
                            timeoutforrssend = 0;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                MainVM.IsEnableLodingBarControl = false;
                                MainVM.IsEnablePanelControl = true;
                            });
                        }
                        else
                        {
                            // On the tick where the counter is 10, about ten seconds without a
                            // reply, the oldest waiting request is written again once. It is moved
                            // to the back of the waiting queue, which only changes the matching
                            // order when several are waiting.
                            if (timeoutforrssend == 10 && requestProcessQueue.TryDequeue(out var dqrequest))
                            {
                                try
                                {
                                    if (usbSeral.IsOpen == false)
                                    {
                                        usbSeral.Open();
                                    }

                                    requestProcessQueue.Enqueue(dqrequest);
                                    usbSeral.Write(dqrequest.wBuffer, 0, dqrequest.ws);
                                }
                                catch (Exception)
                                {
                                    MessageBox.Show("app error in usb.");
                                    Environment.Exit(0);
                                    return;
                                }
                                timeoutforrssend++;
                            }
                            else
                            {
                                timeoutforrssend++;
                            }
                        }
                        // While waiting, the loop sleeps a full second, so each tick is about a
                        // second and a reply can sit in the queue up to that long before it is
                        // handled.
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        // With nothing waiting, the loop polls every 50 ms.
                        Thread.Sleep(50);
                    }
                }
            }
        }
    }
}
