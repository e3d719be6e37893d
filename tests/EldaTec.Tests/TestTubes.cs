using System.Collections.Generic;
using System.Linq;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;
using CTG_Tube_RDC;

// Subject.AllowNotify, the operator and the audit trail are static: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EldaTec.Tests
{
    /// <summary>
    /// Builds what a caller hands to the add-tube command: a cytometer with FSC, SSC, FL1, FL2
    /// and compensation over the two fluorescence channels.
    /// </summary>
    static class TestTubes
    {
        public static CytometerInfo Cytometer()
        {
            CytometerInfo cytometer = new CytometerInfo();
            string[] names = { "FSC", "SSC", "FL1", "FL2" };
            EnumChannelDefine[] ids = { EnumChannelDefine.CHANNEL_FSC, EnumChannelDefine.CHANNEL_SSC, EnumChannelDefine.CHANNEL_FL1, EnumChannelDefine.CHANNEL_FL2 };
            for (int i = 0; i < names.Length; i++)
            {
                CytometerChannel channel = new CytometerChannel();
                channel.Channel = new Channel { ChannelID = ids[i], ChannelName = names[i] };
                channel.Gain = 100;
                channel.UseFluorescence = true;
                cytometer.ListChannels.Add(channel);
            }
            cytometer.WidthChannelName = "FSC";
            cytometer.UpdateListSignal();
            return cytometer;
        }

        /// <summary>
        /// A tube manager from the factory, with what a caller must hand it: the reserved-name
        /// pattern, a load manager and a file manager.
        /// </summary>
        public static ITubeManage Manager()
        {
            ITubeManage manage = EldaTec_Factory.CreateTubeManage();
            manage.RegexTubeName = new System.Text.RegularExpressions.Regex("^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])$");
            manage.TubeLoadManage = EldaTec_Factory.CreateTubeLoadManage();
            manage.TubeFileManage = EldaTec_Factory.CreateTubeFileManage();
            return manage;
        }

        public static ITube AddTube(ITubeManage manage)
        {
            ICommand_AddTube add = CommandFactory.CreateAddTube();
            Prepare(add, manage);
            add.Do();
            return manage.Current;
        }

        /// <summary>Adds a custom signal to the tube by command, as the program does.</summary>
        public static void AddCustomSignal(ITubeManage manage, ITube tube, string name, string formula)
        {
            ICommand_AddCustomSignal add = CommandFactory.CreateAddCustomSignal();
            add.TubeManage = manage;
            add.Tube = tube;
            add.SignalName = name;
            add.Formula = formula;
            add.Do();
        }

        /// <summary>Hands an add-tube command the manager, the cytometer and both compensations.</summary>
        public static void Prepare(ICommand_AddTube add, ITubeManage manage)
        {
            add.TubeManage = manage;
            add.CytometerInfo = Cytometer();
            add.CompensationInfoArea = new CompensationInfo(new List<string> { "FL1", "FL2" });
            add.CompensationInfoHeight = new CompensationInfo(new List<string> { "FL1", "FL2" });
        }
    }

    /// <summary>An observer that keeps every message it hears, with its parameter.</summary>
    class Heard : CMN_Patterns.Observer.IObserver
    {
        public List<(int Id, object Parameter)> All = new List<(int, object)>();
        public void Update(object subject, int nMsgNotify, object parameter)
        {
            All.Add((nMsgNotify, parameter));
        }

        public object Of(object id)
        {
            return All.Single(m => m.Id == System.Convert.ToInt32(id)).Parameter;
        }

        public bool Has(object id)
        {
            return All.Exists(m => m.Id == System.Convert.ToInt32(id));
        }
    }
}
