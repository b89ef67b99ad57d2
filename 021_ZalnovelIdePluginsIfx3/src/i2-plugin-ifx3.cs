/*
 * Adds an IDE plugin with a window that sends IFX3 requests over HTTP and shows the decoded reply.
 * A send click takes the hex request text and can wrap it in a JSON envelope signed with a
 * two-part DES key from the key field. The post runs on a worker thread, and results are passed
 * back to the UI thread, which decodes them as TLV into the tag tree. PlugIn adds a command and a
 * Tools menu item that open this window, and it keeps a static instance so the static menu handler
 * can reach it. Build id, resource and settings accessors complete the assembly.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Security.Cryptography;
using Zalnovel.Core;
using Zalnovel.Model;
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Platform;
using Zalnovel.Parsing;
using Zalnovel.Ide.Plugins.Emv;

namespace Zalnovel.Ide.Plugins.Ifx3
{
public partial class Ifx3HttpClientView
{
	void SendClick(Object sender, RoutedEventArgs e)
	{
		try
		{
			// Stays disabled until a result arrives; every path re-enables it: the catch below,
			// SetResponseText or SetResponse.
			btnSend.IsEnabled = false;

			var data = MetaText.ConvertArrayToHexString(edRequest.Text);
			// The converted text is written back so the editor shows exactly what will be sent.
			edRequest.Text = data;

			// Control values are read here, on the UI thread, because the worker thread must not
			// touch WPF controls.
			var url = edUrl.Text;

			if (cbAutoSign.IsChecked == true)
				data = MakeIfx3Package(data);

			// The lambda captures url and the final data, so later edits in the window do not
			// change a request already in flight.
			var thread = new Thread(()=>SendRequest(url, data));
			  thread.Start();
		}
		catch (Exception x)
		{
			// Failures before the thread starts land here, for example a key field shorter than 16
			// bytes in MakeIfx3Package.
			edResponse.Text = x.ToString();
			btnSend.IsEnabled = true;
		}
	}

	/// <summary>
	/// Returns a JSON envelope whose data field holds the request-id tag, then the signature tag,
	/// then the original hex message.
	/// </summary>
	string MakeIfx3Package(string data)
	{

		//необходимо вычислить подпись сообщения. Для этого:
		//1 сгенерировать случайный идентификатор запроса (guid) в нижнем регистре
		var requestId = Guid.NewGuid().ToString("N");
		//2 взять ключ из поля ввода. Разбить этот ключ на левую и правую часть по 8 байт
		var key = HexString.ToByteArray(edKey.Text);
		// The key must have at least 16 bytes: fewer makes Array.Copy throw, and bytes past the
		// sixteenth are ignored.
		var leftKey = new byte[8];
		Array.Copy(key,0,leftKey,0,8);
		var rightKey = new byte[8];
		Array.Copy(key,8,rightKey,0,8);
		//3 Получить алгоритмы шифрования DES для левой и правой частей:
		var leftDes = DES.Create();
		leftDes.Key = leftKey;
		leftDes.Mode = CipherMode.CBC;
		leftDes.Padding = PaddingMode.None;
		// A zero IV with CBC over whole blocks makes the last cipher block depend on every input
		// block.
		leftDes.IV = new byte[8];
		var rightDes = DES.Create();
		rightDes.Key = rightKey;
		rightDes.Mode = CipherMode.CBC;
		rightDes.Padding = PaddingMode.None;
		rightDes.IV = new byte[8];

		//4 взять requestId, вычислить MD5(requestID) в нижнем регистре
		var reqBytes = Encoding.GetEncoding(1251).GetBytes(requestId);
		var md5 = MD5.Create();
		// Guid format "N" gives 32 lowercase hex digits, so md5Str is 32 characters, which is 32
		// bytes in code page 1251. That is exactly four DES blocks, as PaddingMode.None requires.
		var md5Str = HexString.FromByteArray(md5.ComputeHash(reqBytes)).ToLowerInvariant();

		//5 зашифровать полученный md5 ключом левой части (leftDES)
		reqBytes = Encoding.GetEncoding(1251).GetBytes(md5Str);
		// Of the 32 encrypted bytes, only the last 8-byte block is used below.
		var encodedStep1 = leftDes.CreateEncryptor().TransformFinalBlock(reqBytes, 0, reqBytes.Length);
		//6 расшифровать последний блок ключом правой части
		var encodedStep2 = rightDes.CreateDecryptor().TransformFinalBlock(encodedStep1, encodedStep1.Length-8, 8);
		//7 зашифровать этот блок еще раз левым ключом
		var lastBlock = leftDes.CreateEncryptor().TransformFinalBlock(encodedStep2, 0, 8);

		// The signature is the hex form of the final 8-byte block.
		var sign = HexString.FromByteArray(lastBlock);
		//8 подготовить данные: тег с requestID и тег с подписью
		reqBytes = Encoding.GetEncoding(1251).GetBytes(requestId);
		// The request id goes in as the hex of its 32 code page 1251 bytes, not as plain text.
		var macData = "1FA00220" + HexString.FromByteArray(reqBytes);
		macData = macData + "1FA00308" + sign;

		//9 склеить эти данные с сообщением
		var request = "{\"protocol\" : \"IFX3\", \"requestID\" : \""+requestId+"\",\"callingSubscriber\" : \""+edCallingSubscriber.Text+"\",\"calledSubscriber\" : \""+edCalledSubscriber.Text+"\", \"data\" : \""+macData+data+"\", \"sign\" : \""+requestId+"\", \"dataType\" : \"tlvemv\"}";

		return request;
	}

	/// <summary>
	/// Runs on the worker thread and posts the trimmed text as code page 1251 bytes. Any exception,
	/// including the WebException that GetResponse throws for HTTP error statuses, is shown through
	/// SetResponseText.
	/// </summary>
	void SendRequest(string url, string data)
	{
		var encodingPP = Encoding.GetEncoding(1251);
		try
		{
			var bytes = encodingPP.GetBytes(data.Trim());

			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

			// With a null proxy, the request goes straight to the URL instead of through the
			// system proxy.
			req.Proxy = null;
			req.Method = "POST";
			req.ContentType = "application/x-www-form-urlencoded";

			Stream st = req.GetRequestStream();
			st.Write(bytes, 0, bytes.Length);

			HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
			Stream resp_st = resp.GetResponseStream();

			if (resp_st != null)
			{
				using (StreamReader sr = new StreamReader(resp_st, encodingPP))
		        {
		        	// The body is decoded as 1251 and then re-encoded. SetResponse decodes it
		        	// again, so the text it shows matches what was read.
		        	var responseData = encodingPP.GetBytes(sr.ReadToEnd());
		            
        			SetResponse(responseData);
				}
			} 
			else
        		SetResponse(new Byte[0]);

		}
		catch (Exception x)
		{
			SetResponseText(x.ToString());
		}
	}

	void SetResponseText(string response)
	{
        // Dispatcher.Invoke blocks the worker until the UI thread reruns this method, and there
        // CheckAccess is true.
        if (!Dispatcher.CheckAccess())
        	Dispatcher.Invoke((Action<string>) SetResponseText,response);
        else
		{
			edResponse.Text = response;
			btnSend.IsEnabled = true;
		}
	}

	void SetResponse(Byte[] response)
	{
        if (!Dispatcher.CheckAccess())
        	Dispatcher.Invoke((Action<Byte[]>) SetResponse, response);
        else
		{
			// An empty body shows a "no response" message and clears the tree instead of decoding.
			if (response.Length > 0)
			{
				var encodingPP = Encoding.GetEncoding(1251);
				edResponse.Text = encodingPP.GetString(response);
				// Rebuilds the tag tree from the text just shown.
				TlvDecoderView.DecodeTlv(edResponse.Text, trTags.Items);
			}
			else
			{
				edResponse.Text = "Нет ответа";
				trTags.Items.Clear();
			}
			btnSend.IsEnabled = true;
		}
	}

	void CopyClick(object sender, RoutedEventArgs e)
	{
		var result = "";

		// Each selected node's string form goes on its own line. With nothing selected, an empty
		// string is copied.
		foreach (var node in trTags.GetSelectedItems<Node>())
			result += node + Environment.NewLine;

		ThreadSafeClipboard.SetText(result);
	}
}
public partial class Ifx3HttpClientView : UserControl
{
    public Ifx3HttpClientView()
    {
        InitializeComponent();
    }
}
public class PlugIn : IIdePlugIn
{
	/// <summary>
	/// Static so the static click handler can reach the loaded plugin. Connect sets it and
	/// Disconnect clears it.
	/// </summary>
	static PlugIn FInstance;
	IIdeController FController;

    public void Load(IIdeController controller, ILoggingStream log)
    {
    	// Must run first, because it assigns FController, which is used on the next line.
    	Connect(controller, log);

	    // The command and the Tools menu item both lead to the same instance method.
	    FController.RegisterPluginCommand(new PluginCommand("Открыть симулятор продукта IFX3","simulator", OpenProductSimulator));
	}

    public void Unload()
    {
    	Disconnect();
    }

	public void OpenProductSimulator()
	{
		FController.AddDocument(OpenProductSimulatorView());
	}
	
	/// <summary>
	/// Each call builds a new view, so several simulator documents can be open at once.
	/// </summary>
	public LayoutDocument OpenProductSimulatorView()
	{
		var doc =new LayoutDocument();
		doc.Title = "Симулятор клиентского продукта IFX3";
		doc.Content = new Ifx3HttpClientView();
		return doc;
	}

	public string QuerySplashImage()
	{
		return "pack://application:,,,/Zalnovel.Ide.Plugins.Ifx3;component/simulatorsplash.png";
	}

	public string Name
	{
		get {return "Консоль Ifx3"; }
	}

	public string Copyright
	{
		get {return "® Петров С.В., 1998-2017";}
	}

	public string Version
	{
		get {return BuildInfo.BuildId;}
	}

	public IEnumerable<string> Dependencies
	{
		get {return new List<string> {"Zalnovel.Ide.Plugins.Emv"};}
	}

	void Connect(IIdeController controller, ILoggingStream log)
	{
		FInstance = this;
		FController = controller;
		InitializeMenu();
	}

	void Disconnect()
	{
		FInstance = null;
		FController = null;
	}

	/// <summary>
	/// The icon name maps to a PNG resource in this assembly, shown 16 pixels high.
	/// </summary>
	static void CreateMenuItem(ItemCollection parent, string name, RoutedEventHandler handler, string icon)
	{
		var item = new MenuItem();
		item.Header = name;
		item.Icon = new Image {Source = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Plugins.Ifx3;component/" + icon + ".png")), Height = 16};
		item.Click += handler;

		parent.Add(item);
	}

	void InitializeMenu()
	{
		var tools = FController.QueryNamedMenuItem("Tools");
		CreateMenuItem(tools.Items, "Открыть симулятор продукта IFX3", OpenProductSimulator, "simulator");
	}

	/// <summary>
	/// Sends menu clicks to the instance stored by Connect.
	/// </summary>
	static void OpenProductSimulator(Object sender, RoutedEventArgs e)
	{
		FInstance.OpenProductSimulator();
	}

	public MetaTextLine QueryChangesLog()
	{
		// Parses the change log from an embedded resource of this assembly, by manifest name.
		return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.Ifx3.MetaText.changelog", Terminator.Instance);
	}

	public MetaTextLine QuerySettingsDescriptor()
	{
		return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.Ifx3.MetaText.settings", Terminator.Instance);
	}
}
}
namespace Zalnovel.Ide.Plugins.Ifx3
{
    internal static class BuildInfo
    {
        public static string BuildId { get { return "20171124132512"; } }
    }
}
namespace Zalnovel.Ide.Plugins.Ifx3.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is created on first access and reused by later calls.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zalnovel.Ide.Plugins.Ifx3.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
namespace Zalnovel.Ide.Plugins.Ifx3.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        /// <summary>
        /// A single wrapped instance is created when the type is first used and is returned by
        /// Default each time.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
