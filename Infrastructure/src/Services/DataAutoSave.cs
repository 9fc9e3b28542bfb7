/*
 * Saves a snapshot of each monitored device's current readings to the database on a dispatcher
 * timer. Other code assigns the public static model fields, and a null field or list is skipped on
 * each tick. The static constructor reads the interval in minutes from the stored settings, so the
 * settings row must exist before this class is first touched. The timer runs on the dispatcher of
 * the thread that first touches the class. Each Save method uses its own context and its own try
 * block, so one failing device does not stop the others.
 */
using Infrastructure.Models;
using Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace Infrastructure.Services
{
    public class DataAutoSave
    {

        public static readonly DataAutoSave Instance;
        private static readonly DispatcherTimer Timer;
        static DataAutoSave()
        {
            Instance = new DataAutoSave();
            // This DispatcherTimer overload starts the timer at once. With the seeded
            // AutoSaveInterval of 5, it ticks every five minutes. If Retrieve returns null, this
            // line throws and the type cannot be initialized.
            Timer = new DispatcherTimer(
                TimeSpan.FromMinutes(AppParamsServer.Retrieve().AutoSaveInterval),
                DispatcherPriority.Normal,
                OnTick,
                Dispatcher.CurrentDispatcher
            );
        }

        private DataAutoSave()
        {

        }


        ~DataAutoSave()
        {
            Timer.Stop();
        }

        private static void OnTick(object sender, EventArgs e)
        {
            SaveEp2000Data();
            SaveEp3000Data();
            SaveRs485Data();
            SavePv2000ProData();
            SavePh1000Data();
        }
        public static Infrastructure.Models.Ep2000Model Ep2000Pro;
        public static Infrastructure.Models.Ep3000Model Ep3000;
        public static List<Model.Rs485ModelForParal> Rs485;
        public static Model.Pv2000ProM Pv2000Pro;

        public static Model.Ph1000Model Ph1000;
        private static void SavePv2000ProData()
        {
            try
            {
                if (Pv2000Pro != null)
                {
                    using (PMEntity db = new PMEntity())
                    {
                        // RecordTime is stamped just before Add, so each stored row carries the
                        // time of the tick that saved it.
                        Pv2000Pro.RecordTime = DateTime.Now;
                        db.Pv2000ProMs.Add(Pv2000Pro);

                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.GetBaseException().Message, "SavePv2000ProData");
            }
        }

        private static void SaveEp2000Data()
        {
            try
            {
                if (Ep2000Pro != null)
                {
                    using (PMEntity db = new PMEntity())
                    {
                        Ep2000Pro.RecordTime = DateTime.Now;
                        db.Ep2000Models.Add(Ep2000Pro);

                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.GetBaseException().Message, "SaveEp2000Data");
            }
        }

        private static void SaveEp3000Data()
        {
            try
            {
                if (Ep3000 != null)
                {
                    using (PMEntity db = new PMEntity())
                    {
                        Ep3000.RecordTime = DateTime.Now;
                        db.Ep3000Models.Add(Ep3000);

                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.GetBaseException().Message, "SaveEp3000Data");
            }

        }
        private static void SaveRs485Data()
        {
            try
            {
                if (Rs485 != null)
                {
                    using (PMEntity db = new PMEntity())
                    {
                        // Items with an empty MachineType are skipped. All others go into one
                        // context and are written by a single SaveChanges, so if that call fails,
                        // none of them is stored.
                        foreach (var item in Rs485)
                        {
                            if (string.IsNullOrEmpty(item.MachineType))
                            {
                                continue;
                            }
                            item.RecordTime = DateTime.Now;
                            db.Rs485Models.Add(item);

                        }

                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private static void SavePh1000Data()
        {
            try
            {
                if (Ph1000 != null)
                {
                    using (PMEntity db = new PMEntity())
                    {
                        Ph1000.RecordTime = DateTime.Now;
                        db.Ph1000Ms.Add(Ph1000);
                        db.SaveChanges();

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Calls to this method are removed from builds without the DEBUG symbol. It saves only the
        /// Ep2000, Ep3000 and RS485 data.
        /// </summary>
        [Conditional("DEBUG")]
        public static void SaveTest()
        {
            SaveEp2000Data();
            SaveEp3000Data();
            SaveRs485Data();
        }

    }
}
