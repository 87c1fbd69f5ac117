using System;
using System.IO.Pipes;
using System.Text;

namespace AlmeVio
{
    /// <summary>
    /// The launcher's end of the codec engine's named pipe, once the engine has connected to it;
    /// commands go to the engine as "code|data", as SendPipeDataToCodecEngine sends them.
    /// </summary>
    public class RPCPerformancePipe
    {
        public NamedPipeServerStream Pipe;

        public void CancelConnection(string machineId)
        {
            try
            {
                string command = (int)CalvaBexPerformanceCommand.CancelConnection + "|" + machineId;
                if (Pipe != null && Pipe.IsConnected)
                {
                    byte[] data = Encoding.ASCII.GetBytes(command);
                    Pipe.Write(data, 0, data.Length);
                    Pipe.Flush();
                    Log.WriteErrorLog("Message send to codec engine pipe: " + command);
                }
                else
                {
                    Log.WriteErrorLog("Codec engine pipe not connected @ CancelConnection msg : " + command);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ RPCPerformancePipe.CancelConnection : " + ex.ToString());
            }
        }
    }
}
