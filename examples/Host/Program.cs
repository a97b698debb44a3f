// The host's part in running WelreLix, as the machine's control program does it: Initial(), wait for the
// PPCs, load a recipe, name the VS file, auto run, start live for each piece and side, wait for the
// inspection results, Dispose(). Run it in a folder that holds Communication.ini under its literal name.
using System;
using System.Threading;
using ObvoRo;

namespace Host
{
    public class Program
    {
        private static bool WaitFor(string What, Func<bool> Condition, int Seconds)
        {
            DateTime End = DateTime.Now.AddSeconds(Seconds);
            while (!Condition())
            {
                if (DateTime.Now > End)
                {
                    Console.WriteLine(What + ": no answer after " + Seconds + " s, going on");
                    return false;
                }
                Thread.Sleep(50);
            }
            Console.WriteLine(What + ": OK");
            return true;
        }

        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: Host <recipe> <materialNo> <batchNo> <pieces>");
                return 1;
            }
            int Pieces = int.Parse(args[3]);
            WelreLix Wx = new WelreLix();
            Wx.OnRunOnce = Side => Console.WriteLine("run once from a PPC, side " + Side);
            Wx.On3dDetectorRunOnce = Side => Console.WriteLine("run once from the 3D detector, side " + Side);
            Wx.Initial();
            for (int i = 0; i < Wx.GetMaxPpcNumber(); i++)
            {
                int ID = i;
                WaitFor("PPC " + (ID + 1) + " connected", () => Wx.GetPpcIsConnect(ID), 120);
            }

            Wx.SetLoadFile(args[0]);
            WaitFor("load recipe " + args[0], Wx.CheckLoadFileOKFlagAllRespond, 10);
            Wx.SetSendVSNameFile(args[1], args[2]);
            Console.WriteLine("order number: " + Wx.ReadOrderNo());
            Wx.SetAutoRun();
            WaitFor("auto run", Wx.CheckAutoRunOKFlagAllRespond, 10);
            for (int Piece = 1; Piece <= Pieces; Piece++)
            {
                for (int Side = 0; Side <= 1; Side++)
                {
                    int P = Piece, S = Side;
                    Wx.SetStartLive(P, S);
                    WaitFor("start live piece " + P + " side " + S, () => Wx.CheckStartLiveOKFlagAllRespond(P, S), 10);
                }
            }

            WaitFor("inspection of " + Pieces + " pieces", () => Wx.ReadIsAutoRunFinish(Pieces), 300);
            for (int Piece = 1; Piece <= Pieces; Piece++)
            {
                Console.WriteLine("piece " + Piece + " result: " + Wx.GetInspectResult(Piece));
            }
            Console.WriteLine("defects: " + Wx.GetSumDefectNum());
            Wx.Dispose();
            return 0;
        }
    }
}
