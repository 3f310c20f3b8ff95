using System;
using System.IO.Ports;
using System.Management; //used to find out what COM port is needed

namespace EVTARIX.obvoDex.EVM
{
    public class Packet
    {
        public int Data1;
    	public int Data2;
    	public int Command;
    }
    
    public class SerialComm
    {
    	public string PortName
        {
        	get
        	{
        		return portName;
        	}
        }

	public event onPacketReady PacketReady;
	public delegate void onPacketReady(Packet dataPacket);
	
	private SerialPort SerialPort;
	private string portName;
	private SerialDataReceivedEventHandler port_DataReceivedEventHandler;
	private Packet dataPacket;
	/// <summary>
	/// FIFO[0] always holds the newest byte and FIFO[5] the oldest, so a complete packet shows its
	/// first byte in FIFO[5] and its last byte in FIFO[0].
	/// </summary>
	private int[] FIFO = new int[6]; //used to detect the packet in the serial stream
	private bool ReceiveEnabled; //when false, reading the port is disabled
	private ushort NBytesInFIFO; //total number of bytes in the received serial data until then
	private byte RecCommandLowerLimit; //lower limit in received command
	private byte RecCommandUpperLimit = 4; //upper limit in received command

        public SerialComm()
        {
		//try to locate the COM port set aside by windows for the Launchpad debugger
		//this is the one that appears when using a TUSB3410
		SerialPort = new SerialPort();
		portName = "None";
		dataPacket = new Packet();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPentity");
		string caption;
			foreach (ManagementObject serialPort in searcher.Get())
			{
				caption = Convert.ToString(serialPort["Caption"]);
				if ((serialPort["Caption"] != null) && (caption.Contains("TUSB3410")))
				{
					portName = caption.Substring(caption.IndexOf("("));
					portName = portName.Replace("(", "").Replace(")", "");
				}
			}
		
		//set the SerialPort parameters and try to open the port
		SerialPort.PortName = portName;
		SerialPort.BaudRate = 57600;
		SerialPort.Parity = Parity.None;
		SerialPort.DataBits = 8;
		SerialPort.StopBits = StopBits.One;
		
		//try to open the port in case it exists
		try
		{	
			if (!SerialPort.IsOpen)
			{
				SerialPort.Open();
				port_DataReceivedEventHandler = new SerialDataReceivedEventHandler(port_DataReceived);
			}
		}
		catch
		{
			//port not connected
		}
        }
        
        //destructor
        //makes sure the port is closed in case it is open when the IHM is killed
        ~SerialComm()
        {
        	try
		{
			SerialPort.Close();
		}
		catch
		{
			//port not found
		}
        }
        
        //make sure the port is closed
        public void Close()
        {
        	try
		{
			SerialPort.Close();
		}
		catch
		{
			//port not found
		}
        }
        
        public void Write(byte DSPCommand, int DSPData1, int DSPData2)
        {
        	//send the binary data to the EVM board via COM port
		SerialPort.Write(new byte[] {DSPCommand, (byte)((DSPData1 >> 8) & 0xFF), (byte)(DSPData1 & 0xFF), (byte)((DSPData2 >> 8) & 0xFF), (byte)(DSPData2 & 0xFF), DSPCommand}, 0, 6); //command sent at both ends of the packet
        }
        
        public void RunEvents()
        {
        	try
        	{
			SerialPort.DiscardInBuffer(); //reset any backlog
		}
		catch {};
		NBytesInFIFO = 0; //reset the FIFO counter because the stack is reset
		// The values 1 to 6 are all different, so the old contents cannot make the first and last
		// bytes look equal before six real bytes have arrived.
		FIFO[0] = 1;
		FIFO[1] = 2;
		FIFO[2] = 3;
		FIFO[3] = 4;
		FIFO[4] = 5;
		FIFO[5] = 6;
		ReceiveEnabled = true; //we need to work
		// The handler is only created when the port opens successfully, so it is null if opening
		// failed.
		SerialPort.DataReceived += port_DataReceivedEventHandler;
        }
        
        public void PauseEvents()
        {
        	ReceiveEnabled = false; //we don't want to work, but don't wipe the stack yet
		SerialPort.DataReceived -= port_DataReceivedEventHandler;
        }

        /*method to handle serial receive events. Reads available data from received stream, parses it into
        some int data and raises PacketReady when a valid packet is found.*/
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {	
		int i, BytesRead;
		byte[] newDataIn = new byte[1000]; //array to store received bytes
		//read all the received data
		BytesRead = 0;
		if (ReceiveEnabled)
		{
			try
			{
				BytesRead = SerialPort.Read(newDataIn, 0, 1000);
			}
			catch
			{
				//no data read
			};
		}
		for (i=0; i<BytesRead; i++)//process each received data
		{
			//insert the data at the start of the FIFO buffer
			FIFO[5] = FIFO[4];
			FIFO[4] = FIFO[3];
			FIFO[3] = FIFO[2];
			FIFO[2] = FIFO[1];
			FIFO[1] = FIFO[0];
			FIFO[0] = newDataIn[i];
			
			// The counter only reaches 5 after five bytes have been shifted in, so this test first
			// runs on the sixth byte.
			if (NBytesInFIFO >= 5) //only execute if we already have 6 or more bytes
			{
				//detect if a packet is present in the stack; a packet is only detected if the first and last bytes are the same
				//and within the correct range of commands
				if ((FIFO[5] == FIFO[0]) && (FIFO[5] >= RecCommandLowerLimit) && (FIFO[5] <= RecCommandUpperLimit))
				{
					//found a packet, parse it
					NBytesInFIFO = 0;
					// Bytes arrive high byte first. For example, bytes 0x01 then 0x2C give 300.
					dataPacket.Data1 = (FIFO[4]<<8) + FIFO[3];
					dataPacket.Data2 = (FIFO[2]<<8) + FIFO[1];
					dataPacket.Command = FIFO[0];
					// A single Packet object is reused and overwritten by the next match. The
					// event is raised on the serial port's thread and assumes at least one
					// subscriber.
					PacketReady(dataPacket);
					//reset packet detector
					NBytesInFIFO = 0;
					FIFO[0] = 1;
					FIFO[1] = 2;
					FIFO[2] = 3;
					FIFO[3] = 4;
					FIFO[4] = 5;
					FIFO[5] = 6;
				}
			}
			else
			{
				NBytesInFIFO++; //incomplete FIFO for packet detection. Just increment the byte
			}
		}
        }
    }
}
