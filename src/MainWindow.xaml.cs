/*
 * Encrypts a file the user picks and saves it with a header. The encrypt button calls openfile,
 * which loads the file into fileData, zero-padded to a multiple of 16 bytes. The button then
 * records the original length in Bytes and calls AesEncryptor, which AES-encrypts the data and
 * puts a 512-byte header in front. The result is written to a second file the user chooses. The
 * shared fields carry data between these steps, so openfile must run before AesEncryptor.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using WinForm = System.Windows.Forms;

namespace BELVIRIA
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        FileStream fileStream;//文件流
        /// <summary>
        /// Kept as a field because the click handler reads fdl.FileName after openfile returns.
        /// </summary>
        WinForm.OpenFileDialog fdl;//文件打开对话框

        byte[] fileData;//源文件数据流
        byte[] encode_Data;//加密后数据流
        byte[] decode_Data;//解密后数据流
        /// <summary>
        /// Example: a 20-byte file gives len 32 and MOD16 12.
        /// </summary>
        long len;//用于确定实际存储所需数组长度（16的整数位）
        long MOD16;//用于存储补位数
        long Bytes;//用于存储源文件长度


        public MainWindow()
        {
            InitializeComponent();
        }

        //加密按钮
        private void 加密文件按钮_Click(object sender, RoutedEventArgs e)
        {
            程序信息.Text = null;//信息栏清空

            openfile();//打开文件，并读取其中的信息，存储到byte[] fileData中
            // fileData stays null if the open dialog is cancelled or the file is over 5 MB, so
            // nothing happens in those cases.
            if (fileData != null)
            {

                FileInfo filInfo = new FileInfo(fdl.FileName);//打开文件后文件栏显示文家信息
                程序信息.Text += "文件名:   " + filInfo.Name + "\r\n";
                程序信息.Text += "大小:     " + ((float)filInfo.Length / 1024).ToString() + "KB" + ", "
                                          + filInfo.Length.ToString() + "bytes\r\n";
                程序信息.Text += "路径:     " + filInfo.DirectoryName + "\r\n";
                程序信息.Text += "创建时间: " + filInfo.CreationTime.ToString() + "\r\n";
                程序信息.Text += "修改时间: " + filInfo.LastWriteTime.ToString() + "\r\n";
                程序信息.Text += "访问时间: " + filInfo.LastAccessTime.ToString() + "\r\n";

                // Must be set before AesEncryptor runs, because the header copies its length from
                // this field.
                Bytes = filInfo.Length;//避免重复读取文件信息

                encode_Data = AesEncryptor(fileData);//加密文件byte[] fileData并输出到byte[] encode_Data

                程序信息.Text += "加密完成" + "\r\n";

                //保存加密后的文件
                WinForm.SaveFileDialog sdl = new WinForm.SaveFileDialog();//另存为文件对话框
                sdl.Title = "保存文件";
                sdl.Filter = "edo文件|*.edo|所有文件|*.*";
                sdl.FileName = string.Empty;
                sdl.FilterIndex = 1;
                sdl.RestoreDirectory = true;
                sdl.DefaultExt = "edo";//生成文件的默认扩展名
                sdl.AddExtension = true;
                sdl.RestoreDirectory = true;
                // Cancelling here returns without clearing the data fields.
                if (sdl.ShowDialog() == WinForm.DialogResult.Cancel) { return; }//如果点击了取消按钮

                //向磁盘写文件的方法，将加密完成的encode_Data写入到硬盘文件中
                FileStream savefileStream = new FileStream(sdl.FileName, FileMode.Create);//创建文件写入流
                BinaryWriter writer = new BinaryWriter(savefileStream, Encoding.Unicode);//创建写入流捆绑器
                // Writing a byte array puts the raw bytes on disk with no length prefix, so the
                // Unicode encoding has no effect here.
                writer.Write(encode_Data);//向硬盘文件中写入加密后的文件信息
                writer.Close();//关闭写入流捆绑器的方法
                savefileStream.Close();//关闭文件流的方法

                //到目前为止，加密文件已经成功保存到硬盘文件中了，接下来释放资源
                fileData = null;
                encode_Data = null;
                decode_Data = null;
            }


        }

        //打开文件的方法，并读取其中的信息（使用方法：openfile()）
        private void openfile()
        {
            fileData = null;
            encode_Data = null;
            decode_Data = null;

            fdl = new WinForm.OpenFileDialog();//声明WindowsForms对话框；

            fdl.Title = "选择要加密的文件";
            fdl.Filter = "bin文件|*.bin|所有文件|*.*";
            fdl.FileName = string.Empty;
            fdl.FilterIndex = 1;
            fdl.RestoreDirectory = true;
            fdl.DefaultExt = "bin";//生成文件的默认扩展名

            WinForm.DialogResult DialogResult = fdl.ShowDialog();//WindowsForms形式的文件对话框

            if (DialogResult == WinForm.DialogResult.Cancel) { return; }//如果点击了取消文件按钮

            if (DialogResult == WinForm.DialogResult.OK)//如果点击了打开文件按钮
            {
                using (fileStream = File.Open(fdl.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Files over 5 MB are rejected silently and leave every data field null.
                    if (fileStream.Length > 5 * 1024 * 1024)
                    {
                        fileStream.Close();
                        return;
                    }
                    else
                    {
                        if (fileStream.Length % 16 != 0)
                        {
                            // Rounds the size up to the next multiple of 16; the new array's extra
                            // bytes stay zero.
                            len = fileStream.Length + (16 - fileStream.Length % 16);
                            MOD16 = 16 - fileStream.Length % 16;
                        }
                        else
                        {
                            len = fileStream.Length;
                            MOD16 = 0;
                        }

                        fileData = new byte[len];//数据流数组赋初值

                        encode_Data = new byte[len];
                        decode_Data = new byte[len];
                    }

                    // An empty file yields an empty array, not null, so encryption still runs.
                    SafeRead(fileStream, fileData);

                    fileStream.Close();
                }
            }
        }


        private void SafeRead(Stream stream, byte[] data)//Stream是一个抽象流，可能是FileStream也可能是MemoryStream
        {
            int offset = 0, remaining = data.Length;
            // Stream.Read may return fewer bytes than asked, so it loops until the array is full.
            while (remaining > 0)
            {
                int read = stream.Read(data, offset, remaining);
                // A zero return means end of stream; any bytes not filled stay zero.
                if (read <= 0) break;
                remaining -= read;
                offset += read;
            }
        }


        private byte[] AesEncryptor(byte[] bsFile)
        {
            Byte[] key = System.Text.Encoding.Default.GetBytes("PLACEHOLDER_KEY_0123456789ABCDEF");
            // PKCS7 always adds padding, so already-aligned input still grows by one block; 32
            // input bytes become 48 cipher bytes.
            byte[] cipherData = new RijndaelManaged
            {
                KeySize = 256,
                Key = key,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            }.CreateEncryptor().TransformFinalBlock(bsFile, 0, bsFile.Length);


            // The 20 ASCII characters encode to 20 bytes, which fit in front of offset 32.
            byte[] tag = Encoding.GetEncoding("GB2312").GetBytes("ENDOMOTORWITHAPEXedo");
            byte[] head = new byte[512];
            for (int i=0; i < head.Length; i++)//初始化数组head，所有的值都是0
            {
                head[i] = 0x00;
            }

            for (int i = 0; i < tag.Length; i++)//利用tag初始化head
            {
                head[i] = tag[i];
            }

            // Big-endian, only the low 32 bits are stored; this is enough because the 5 MB limit
            // keeps lengths small. Example: 20 bytes is stored as 00 00 00 14.
            head[32] = (byte)(Bytes >> 24);//head[32]~head[35]是文件长度
            head[33] = (byte)(Bytes >> 16);
            head[34] = (byte)(Bytes >> 8);
            head[35] = (byte)(Bytes >> 0);

            // Output is the 512 header bytes followed by the ciphertext, so the ciphertext starts
            // at offset 512.
            return head.Concat(cipherData).ToArray(); 
        }
    }
}
