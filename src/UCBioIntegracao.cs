using System;
using UNIONCOMM.SDK.UCBioBSP;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
namespace Test2
{
    public partial class UCBioIntegracao
    {
        static UCBioIntegracao() {
            // The handler is attached to the whole AppDomain, so it runs for every failed assembly
            // load in it, not only this class's.
            System.AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(LoadFromSameFolder);
        }

        /// <summary>
        /// Resolves a missing assembly from the folder of this DLL. A name like "X, Version=...,
        /// Culture=..." becomes X.dll beside it. Returning null when that file is absent lets the
        /// runtime's normal load failure go ahead.
        /// </summary>
        static Assembly LoadFromSameFolder(object sender, ResolveEventArgs args)
        {
            string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string assemblyPath = Path.Combine(folderPath, new AssemblyName(args.Name).Name + ".dll");
            if (!File.Exists(assemblyPath)) return null;
            return Assembly.LoadFrom(assemblyPath);
        }

  


        /// <summary>
        /// ComVisible exposes this method to COM callers. In the default unchecked context the sum
        /// wraps, so int.MaxValue + 1 gives int.MinValue.
        /// </summary>
        [ComVisible(true)]
        public static int add(int left, int right)
        {
            return left + right;
        }

        /// <summary>
        /// String concatenation treats a null operand as empty, so adds(null, "a") returns "a".
        /// </summary>
        public static string adds(string left, string right)
        {
            return left + right;
        }

        public static String recebe()
        {
            try
            {
                //CARREGAR SDK LEITORA
                UCBioAPI api = new UCBioAPI();

                //habilitar envio de dados  
                UCBioAPI.Export export = new UCBioAPI.Export(api);

                //tipo de templat
                UCBioAPI.Type.TEMPLATE_TYPE tk = UCBioAPI.Type.TEMPLATE_TYPE.SIZE400;

                //variaveis 
                Int16 id;                               //id leitora
                UCBioAPI.Type.HFIR hFIR;              //classe que recebera os dados da leitora 

                string sinal = "0";                     //usado para retorno

                //leitura
                id = 255;                               //id generico e sempre esse leitor
                hFIR = new UCBioAPI.Type.HFIR();        //instancia
                api.OpenDevice(id);                     //abri comunicaçao com a leitora

                if (api.Capture(UCBioAPI.Type.FIR_PURPOSE.VERIFY, out hFIR) == 0)
                {//captura imagem

                    UCBioAPI.Type.INPUT_FIR iFIR = new UCBioAPI.Type.INPUT_FIR();               //instancia para converter template em string
                    iFIR.Form = UCBioAPI.Type.INPUT_FIR_FORM.HANDLE;                            //seta
                    iFIR.InputFIR.FIRinBSP = hFIR;                                              //seta retorno da captura

                    UCBioAPI.Export.EXPORT_DATA exportData;
                    exportData = new UCBioAPI.Export.EXPORT_DATA();                             //instancia

                    export.FIRToTemplate(iFIR, out exportData, tk);                                    //converte a imagem em template
                    api.CloseDevice(id);                                                        //fecha a leitora antes de devolver

                    // BitConverter gives text like "0A-FF", and removing the dashes yields "0AFF",
                    // the form StringToByteArray and compara read back.
                    return BitConverter.ToString(exportData.FingerInfo[0].Template[0].Data).Replace("-", "");  //template string formatado e retornado
                }
                api.CloseDevice(id);
                // "0" means the capture did not return 0. Any exception comes back as its message
                // text instead, so callers can tell the results apart only by content.
                return sinal;
            }
            catch (Exception p)                                                                    //qq erro devolve a menssagem
            {
                return p.Message;
            }

        }

        public static String recebe2()
        {
            try
            {
                //CARREGAR SDK LEITORA
                UCBioAPI api = new UCBioAPI();

                //habilitar envio de dados  
                UCBioAPI.Export export = new UCBioAPI.Export(api);

                //variaveis 
                UCBioAPI.Type.WINDOW_OPTION win = new UCBioAPI.Type.WINDOW_OPTION();       //opçao de como pegar imagem
                UCBioAPI.Type.HFIR auditHFIR = new UCBioAPI.Type.HFIR();                    //classe que recebera o retorno do capture

                string imagemBs = "00";                                                     //usado para retorno é necessario pois return nao pode ser nulo
                string sinal = "00";
                UCBioAPI.Type.TEMPLATE_TYPE tk = UCBioAPI.Type.TEMPLATE_TYPE.SIZE400;      //define tamanho template
                Int16 id = 255;                                         //id generico da leitora
                UCBioAPI.Type.HFIR hFIR = new UCBioAPI.Type.HFIR();     // handle que recebera o retorno do capture dedo


                //leitura
                api.OpenDevice(id);                                     //abri comunicaçao com a leitora
                win.WindowStyle = 0x00000001;

                // auditHFIR is passed with the AUDIT purpose so the capture also returns the
                // scanned image, which AuditFIRToImage reads below.
                if (api.Capture(UCBioAPI.Type.FIR_PURPOSE.AUDIT, out hFIR, UCBioAPI.Type.TIMEOUT.DEFAULT, auditHFIR, win) == 0) //captura imagem
                {   //se valor ==0 leitura correta

                    UCBioAPI.Type.INPUT_FIR iFIR = new UCBioAPI.Type.INPUT_FIR();               //envia hFIR
                    iFIR.Form = UCBioAPI.Type.INPUT_FIR_FORM.HANDLE;                            //tipo; aqui seta pra captura do dedo
                    iFIR.InputFIR.FIRinBSP = hFIR;                                              //capture dedo

                    UCBioAPI.Export.EXPORT_DATA exportData;
                    exportData = new UCBioAPI.Export.EXPORT_DATA();                             //instancia

                    export.FIRToTemplate(iFIR, out exportData, tk);                                    //pega o template de acordo com os parametros

                    // The same INPUT_FIR is pointed at the audit handle only after the template
                    // has been exported from hFIR. Swapping it earlier would make FIRToTemplate
                    // read the audit handle.
                    iFIR.InputFIR.FIRinBSP = auditHFIR;                                         //pega retorno do capture que é a imagem biometrica

                    UCBioAPI.Export.EXPORT_AUDIT_DATA exportAudit;
                    exportAudit = new UCBioAPI.Export.EXPORT_AUDIT_DATA();                      //instancia

                    export.AuditFIRToImage(iFIR, out exportAudit);                                     //seta info

                    // Code page 1252 maps each byte to one char and back, on any machine's locale.
                    imagemBs = Encoding.GetEncoding(1252).GetString(exportAudit.AuditData[0].Image[0].Data);     //pega char


                    iFIR = null;
                    api.CloseDevice(id);                                                        //fecha a leitora antes de devolver
                    //devolve: long template + string imagem biometrica
                    return Encoding.GetEncoding(1252).GetString(exportData.FingerInfo[0].Template[0].Data) + imagemBs;
                }
                api.CloseDevice(id);
                // "00" means the capture did not return 0. Exceptions come back as their message
                // text.
                return sinal;
            }
            catch (Exception p)                                                       //excepciao
            {
                return p.Message;
            }
        }

        //retorna template + bytearray da imagem
        public static String recebe3()
        {
            try
            {
                //CARREGAR SDK LEITORA
                UCBioAPI api = new UCBioAPI();

                //habilitar envio de dados  
                UCBioAPI.Export export = new UCBioAPI.Export(api);

                //variaveis 
                UCBioAPI.Type.WINDOW_OPTION win = new UCBioAPI.Type.WINDOW_OPTION();       //opçao de como pegar imagem
                UCBioAPI.Type.HFIR auditHFIR = new UCBioAPI.Type.HFIR();                    //classe que recebera o retorno do capture

                string sinal = "00";
                UCBioAPI.Type.TEMPLATE_TYPE tk = UCBioAPI.Type.TEMPLATE_TYPE.SIZE400;      //define tamanho template
                Int16 id = 255;                                         //id generico da leitora
                UCBioAPI.Type.HFIR hFIR = new UCBioAPI.Type.HFIR();     // handle que recebera o retorno do capture dedo


                //leitura
                api.OpenDevice(id);                                     //abri comunicaçao com a leitora
                win.WindowStyle = 0x00000001;

                if (api.Capture(UCBioAPI.Type.FIR_PURPOSE.AUDIT, out hFIR, UCBioAPI.Type.TIMEOUT.DEFAULT, auditHFIR, win) == 0) //captura imagem
                {   //se valor ==0 leitura correta

                    UCBioAPI.Type.INPUT_FIR iFIR = new UCBioAPI.Type.INPUT_FIR();               //envia hFIR
                    iFIR.Form = UCBioAPI.Type.INPUT_FIR_FORM.HANDLE;                            //tipo; aqui seta pra captura do dedo
                    iFIR.InputFIR.FIRinBSP = hFIR;                                              //capture dedo

                    UCBioAPI.Export.EXPORT_DATA exportData;
                    exportData = new UCBioAPI.Export.EXPORT_DATA();                             //instancia

                    export.FIRToTemplate(iFIR, out exportData, tk);                                    //pega o template de acordo com os parametros

                    // The same INPUT_FIR is pointed at the audit handle only after the template
                    // has been exported from hFIR. Swapping it earlier would make FIRToTemplate
                    // read the audit handle.
                    iFIR.InputFIR.FIRinBSP = auditHFIR;                                         //pega retorno do capture que é a imagem biometrica

                    UCBioAPI.Export.EXPORT_AUDIT_DATA exportAudit;
                    exportAudit = new UCBioAPI.Export.EXPORT_AUDIT_DATA();                      //instancia

                    export.AuditFIRToImage(iFIR, out exportAudit);                                     //seta info

                    Encoding.Default.GetString(exportAudit.AuditData[0].Image[0].Data);         //pega char

                    iFIR = null;

                    // String.Format has no placeholders here, so the path is "\c.bmp", rooted at
                    // the current drive.
                    String caminhoBmp = String.Format("\\" + "c" + ".bmp");

                    api.CloseDevice(id);                                                        //fecha a leitora antes de devolver
                    //devolve: long template + imagem biometrica em bmp
                    return Encoding.GetEncoding(1252).GetString(exportData.FingerInfo[0].Template[0].Data) + Encoding.GetEncoding(1252).GetString(SaveBMP(caminhoBmp , exportAudit.AuditData[0].Image[0].Data, exportAudit.ImageWidth, exportAudit.ImageHeight, (exportAudit.ImageWidth * exportAudit.ImageHeight)));
                }
                api.CloseDevice(id);
                // "00" means the capture did not return 0. Exceptions come back as their message
                // text.
                return sinal;
            }
            catch (Exception p)                                                       //excepciao
            {
                return p.Message;
            }
        }


        //retorna template + tamanho + byte[] da Imagem
        public static String recebe4()
        {

            try
            {
                //CARREGAR SDK LEITORA
                UCBioAPI api = new UCBioAPI();

                //habilitar envio de dados  
                UCBioAPI.Export export = new UCBioAPI.Export(api);

                //variaveis 
                UCBioAPI.Type.WINDOW_OPTION win = new UCBioAPI.Type.WINDOW_OPTION();       //opçao de como pegar imagem
                UCBioAPI.Type.HFIR auditHFIR = new UCBioAPI.Type.HFIR();                    //classe que recebera o retorno do capture

                string sinal = "00";
                UCBioAPI.Type.TEMPLATE_TYPE tk = UCBioAPI.Type.TEMPLATE_TYPE.SIZE400;      //define tamanho template
                Int16 id = 255;                                         //id generico da leitora
                UCBioAPI.Type.HFIR hFIR = new UCBioAPI.Type.HFIR();     // handle que recebera o retorno do capture dedo


                //leitura
                api.OpenDevice(id);                                     //abri comunicaçao com a leitora
                win.WindowStyle = 0x00000001;

                if (api.Capture(UCBioAPI.Type.FIR_PURPOSE.AUDIT, out hFIR, UCBioAPI.Type.TIMEOUT.DEFAULT, auditHFIR, win) == 0) //captura imagem
                {   //se valor ==0 leitura correta

                    UCBioAPI.Type.INPUT_FIR iFIR = new UCBioAPI.Type.INPUT_FIR();               //envia hFIR
                    iFIR.Form = UCBioAPI.Type.INPUT_FIR_FORM.HANDLE;                            //tipo; aqui seta pra captura do dedo
                    iFIR.InputFIR.FIRinBSP = hFIR;                                              //capture dedo

                    UCBioAPI.Export.EXPORT_DATA exportData;
                    exportData = new UCBioAPI.Export.EXPORT_DATA();                             //instancia

                    export.FIRToTemplate(iFIR, out exportData, tk);                                    //pega o template de acordo com os parametros

                    // The same INPUT_FIR is pointed at the audit handle only after the template
                    // has been exported from hFIR. Swapping it earlier would make FIRToTemplate
                    // read the audit handle.
                    iFIR.InputFIR.FIRinBSP = auditHFIR;                                         //pega retorno do capture que é a imagem biometrica

                    UCBioAPI.Export.EXPORT_AUDIT_DATA exportAudit;
                    exportAudit = new UCBioAPI.Export.EXPORT_AUDIT_DATA();                      //instancia

                    export.AuditFIRToImage(iFIR, out exportAudit);                                     //seta info

                    String retorno = Encoding.GetEncoding(1252).GetString(exportData.FingerInfo[0].Template[0].Data);         //pega char

                    String caminhoBmp = String.Format("\\" + "c" + ".bmp");

                    iFIR = null;
                    api.CloseDevice(id);                                                        //fecha a leitora antes de devolver

                    // The BMP bytes are decoded into an image and re-encoded as JPEG, so this
                    // method returns JPEG data, not BMP.
                    Image img = byteArrayToImage(SaveBMP(caminhoBmp, exportAudit.AuditData[0].Image[0].Data, exportAudit.ImageWidth, exportAudit.ImageHeight, (exportAudit.ImageWidth * exportAudit.ImageHeight)));

                    byte[] b = imageToByteArray(img, System.Drawing.Imaging.ImageFormat.Jpeg);
                    img.Dispose();

                    // "00000" pads the JPEG length to five digits, so 1234 becomes "01234".
                    // Lengths of 100000 bytes or more take more than five digits.
                    String templateETamanho = retorno +  b.Length.ToString("00000");

                    
                    

                    // Result layout is the template bytes as text, then the five-digit length,
                    // then the JPEG bytes as text. All bytes are decoded with code page 1252, one
                    // char per byte, so the text after the length has that many chars.
                    return templateETamanho + Encoding.GetEncoding(1252).GetString(b);

                    


                }
                api.CloseDevice(id);
                // "00" means the capture did not return 0. Exceptions come back as their message
                // text.
                return sinal;
            }
            catch (Exception p)                                                       //excepciao
            {
                return p.Message;
            }

        }




        public static String recebeold()
        {
            try
            {
                //CARREGAR SDK LEITORA
                UCBioAPI api = new UCBioAPI();

                //habilitar envio de dados  
                UCBioAPI.Export export = new UCBioAPI.Export(api);

                //tipo de templat
                UCBioAPI.Type.TEMPLATE_TYPE tk = UCBioAPI.Type.TEMPLATE_TYPE.SIZE400;

                //variaveis 
                Int16 id;                               //id leitora
                UCBioAPI.Type.HFIR hFIR;              //classe que recebera os dados da leitora 

                string sinal = "0";                     //usado para retorno

                //leitura
                id = 255;                               //id generico e sempre esse leitor
                hFIR = new UCBioAPI.Type.HFIR();        //instancia
                api.OpenDevice(id);                     //abri comunicaçao com a leitora

                if (api.Capture(UCBioAPI.Type.FIR_PURPOSE.VERIFY, out hFIR) == 0)
                {//captura imagem

                    UCBioAPI.Type.INPUT_FIR iFIR = new UCBioAPI.Type.INPUT_FIR();               //instancia para converter template em string
                    iFIR.Form = UCBioAPI.Type.INPUT_FIR_FORM.HANDLE;                            //seta
                    iFIR.InputFIR.FIRinBSP = hFIR;                                              //seta retorno da captura

                    UCBioAPI.Export.EXPORT_DATA exportData;
                    exportData = new UCBioAPI.Export.EXPORT_DATA();                             //instancia

                    export.FIRToTemplate(iFIR, out exportData, tk);                                    //converte a imagem em template
                    api.CloseDevice(id);                                                        //fecha a leitora antes de devolver

                    // Produces the same dashless hex format as recebe.
                    return BitConverter.ToString(exportData.FingerInfo[0].Template[0].Data).Replace("-", "");  //template string formatado e retornado
                }
                api.CloseDevice(id);
                return sinal;
            }
            catch (Exception p)                                                                    //qq erro devolve a menssagem
            {
                return p.Message;
            }

        }

        public static String compara(String template, String template2)
        {
            try
            {
                bool resposta = false;

                UCBioAPI api = new UCBioAPI();

                UCBioAPI.Export export = new UCBioAPI.Export(api);

                UCBioAPI.Type.TEMPLATE_TYPE tk = UCBioAPI.Type.TEMPLATE_TYPE.SIZE400;

                UCBioAPI.Type.HFIR hFIR = new UCBioAPI.Type.HFIR();
                byte[] data = StringToByteArray(template);

                // Uses the same SIZE400 template type that the recebe methods export with.
                export.TemplateToFIR(data, tk, UCBioAPI.Type.FIR_PURPOSE.VERIFY, out hFIR);////template recebido
                UCBioAPI.Type.INPUT_FIR iFIR1 = new UCBioAPI.Type.INPUT_FIR();
                iFIR1.Form = UCBioAPI.Type.INPUT_FIR_FORM.HANDLE;
                iFIR1.InputFIR.FIRinBSP = hFIR;

                UCBioAPI.Type.HFIR hFIR2 = new UCBioAPI.Type.HFIR();
                byte[] data2 = StringToByteArray(template2);

                export.TemplateToFIR(data2, tk, UCBioAPI.Type.FIR_PURPOSE.VERIFY, out hFIR2);
                UCBioAPI.Type.INPUT_FIR iFIR2 = new UCBioAPI.Type.INPUT_FIR();
                iFIR2.Form = UCBioAPI.Type.INPUT_FIR_FORM.HANDLE;
                iFIR2.InputFIR.FIRinBSP = hFIR2;
                // Returns "True" or "False" from bool.ToString, or an exception message from the
                // catch.
                api.VerifyMatch(hFIR, hFIR2, out resposta);

                return resposta.ToString();
            }
            catch (Exception p)
            {
                return p.Message;
            }
        }


        //para comparar funciona
        public static String compara2(String template, String template2)
        {
            try
            {
                bool resposta = false;

                UCBioAPI api = new UCBioAPI();

                UCBioAPI.Export export = new UCBioAPI.Export(api);

                UCBioAPI.Type.TEMPLATE_TYPE tk = UCBioAPI.Type.TEMPLATE_TYPE.SIZE400;

                UCBioAPI.Type.HFIR hFIR = new UCBioAPI.Type.HFIR();
                byte[] data = StringToByteArray(template);

                export.TemplateToFIR(data, tk, UCBioAPI.Type.FIR_PURPOSE.VERIFY, out hFIR);////template recebido
                var iFIR = new UCBioAPI.Type.INPUT_FIR() { Form = UCBioAPI.Type.INPUT_FIR_FORM.HANDLE };
                iFIR.InputFIR.FIRinBSP = hFIR;

                UCBioAPI.Type.HFIR hFIR2 = new UCBioAPI.Type.HFIR();
                byte[] data2 = StringToByteArray(template2);

                export.TemplateToFIR(data2, tk, UCBioAPI.Type.FIR_PURPOSE.VERIFY, out hFIR2);
                var iFIR2 = new UCBioAPI.Type.INPUT_FIR() { Form = UCBioAPI.Type.INPUT_FIR_FORM.HANDLE };
                iFIR2.InputFIR.FIRinBSP = hFIR2;
                // Returns "True" or "False" from bool.ToString, or an exception message from the
                // catch.
                api.VerifyMatch(hFIR, hFIR2, out resposta);

                return resposta.ToString();
            }
            catch (Exception p)
            {
                return p.Message;
            }
        }
        

        /// <summary>
        /// Reads two hex digits per byte, so "0AFF" gives {0x0A, 0xFF}. An empty string gives an
        /// empty array. An odd length throws from Substring on the last single digit, a non-hex
        /// digit throws FormatException, and null throws.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Pack = 1 keeps this header at 14 bytes. Default packing would pad after bfType and move
        /// every later field away from the fixed offsets the BMP format uses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BITMAPFILEHEADER
        {
            public UInt16 bfType;//- The file type; must be 0x4D42 (the ASCII string "BM").
            public UInt32 bfSize;				/*- The size, in bytes, of the bitmap file. */
            public UInt16 bfReserved1;			/*- Reserved; must be zero. */
            public UInt16 bfReserved2;			/*- Reserved; must be zero. */
            public Int32 bfOffBits;  /*- The offset, in bytes, from the beginning of the BITMAPFILEHEADER structure to the bitmap bits. */
        }

        public struct BITMAPINFOHEADER
        {
            public UInt32 biSize;				/*- The number of bytes required by the structure. */
            public Int32 biWidth;				/*- The width of the bitmap, in pixels. */
            public Int32 biHeight;				/*- The height of the bitmap, in pixels. */
            public UInt16 biPlanes;				/*- The number of planes for the target device. This value must be set to 1. */
            public UInt16 biBitCount;  /*- The number of bits-per-pixel. This value must be 1, 4, 8, or 24. */
            public UInt32 biCompression;			/*- The type of compression for a compressed bottom-up bitmap (top-down DIBs cannot be compressed). This member can be one of the following values: */
            public UInt32 biSizeImage;			/*- The size, in bytes, of the image. */
            public Int32 biXPelsPerMeter;		/*- The horizontal resolution, in pixels-per-meter, of the target device for the bitmap. An application can use this value to select a bitmap from a resource group that best matches the characteristics of the current device. */
            public Int32 biYPelsPerMeter;		/*- The vertical resolution, in pixels-per-meter, of the target device for the bitmap. */
            public UInt32 biClrUsed; 			/*- The number of color indices in the color table that are actually used by the bitmap. If this value is zero, the bitmap uses the maximum number of colors corresponding to the value of the biBitCount member. If biClrUsed is nonzero and the biBitCount member is less than 16, the biClrUsed member specifies the actual number of colors the graphics engine or device driver accesses. If biBitCount is 16 or greater, the biClrUsed member specifies the size of the color table used to optimize performance of the system color palettes. If biBitCount equals 16 or 32, the optimal color palette starts immediately following the BITMAPINFOHEADER. If biBitCount equals 1, 4, or 8, the optimal color palette starts immediately following the three DWORD masks. When the bi Compression member is BI_BITFIELDS, the bit masks immediately follow the structure. When the bi Compression member is BI_JPEG or BI_PNG, the biClrUsed member specifies the number of entries in the structure that follows the BITMAPINFOHEADER structure. When the biCompression member is BI_EXTRAHEADER, the color masks are not defined. The bV5ClrUsed member specifies the number of entries in the color table that are actually used by the bitmap. The bV5RedMask, bV5GreenMask, bV5BlueMask, and bV5AlphaMask members specify the red, green, blue, and alpha channels in image data. */
            public UInt32 biClrImportant;		/*- The number of color indices that are considered important for displaying the bitmap. If this value is zero, all colors are considered important. */

            /// <summary>
            /// Sets biSize to the marshalled size, 40 bytes. SaveBMP sets the same value directly.
            /// </summary>
            public void Init()
            {
                biSize = (UInt32)Marshal.SizeOf(this);
            }

        }

        public struct LPBITMAPINFO
        {
            public BITMAPINFOHEADER bmiHeader;
            public RGBQUAD[] bmiColors;
        }

        /// <summary>
        /// Pack = 1 keeps each entry at exactly 4 bytes in blue, green, red, reserved order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RGBQUAD
        {
            public byte rgbBlue;
            public byte rgbGreen;
            public byte rgbRed;
            public byte rgbReserved;
        }


        /// <summary>
        /// The marshalled bytes of a struct in field order: 14 for BITMAPFILEHEADER, 40 for
        /// BITMAPINFOHEADER, as the BMP format reads them.
        /// </summary>
        private static byte[] StructToByte(object structure)
        {
            int size = Marshal.SizeOf(structure);
            byte[] bytes = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structure, buffer, false);
                Marshal.Copy(buffer, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return bytes;
        }

        //Save BMP data into file
        public static byte[] SaveBMP(String filePath, byte[] iRawData, uint imgWidth, uint imgHeight, uint length)
        {
            // Buffer size is the pixel bytes plus a 14-byte file header, a 40-byte info header and
            // a 1024-byte palette (256 entries of 4 bytes). For a 256 x 360 image with length
            // 92160 that is 92160 + 1078 = 93238 bytes.
            byte[] outdata = new byte[length + Marshal.SizeOf(typeof(BITMAPFILEHEADER)) + Marshal.SizeOf(typeof(BITMAPINFOHEADER)) + Marshal.SizeOf(typeof(RGBQUAD)) * 256];
            try
            {
                byte[] rawBytes;
                //--------------------------------------------

                BITMAPFILEHEADER fileHeader;
                fileHeader.bfType = 0x4d42;//'B'+'M'<<8;
                // Total file length: the pixels plus the 1078 header and palette bytes. It equals
                // outdata's length when length is imgWidth * imgHeight, which is what every caller
                // here passes.
                fileHeader.bfSize = (imgWidth * imgHeight) + (40 + 14 + 1024);
                fileHeader.bfReserved1 = 0;
                fileHeader.bfReserved2 = 0;
                // Pixels start right after both headers and the palette: 14 + 40 + 1024 = 1078.
                fileHeader.bfOffBits = 40 + 14 + 1024;
                rawBytes = StructToByte(fileHeader);
                int fileHeaderLen = Marshal.SizeOf(fileHeader);

                int count = 0;
                int i = 0;

                // Copies the 14 marshalled file-header bytes to the start of the output.
                for (i = 0; i < fileHeaderLen; i++)
                {
                    outdata[i] = rawBytes[i];

                }

                //--------------------------------------------

                BITMAPINFOHEADER imageHeader = default(BITMAPINFOHEADER);
                imageHeader.biSize = (UInt32)Marshal.SizeOf(imageHeader);
                imageHeader.biWidth = (Int32)imgWidth;
                imageHeader.biHeight = (Int32)imgHeight;
                imageHeader.biPlanes = 1;
                // With 8 bits per pixel and biClrUsed 256, each pixel byte is one index into the
                // palette written below.
                imageHeader.biBitCount = 8;
                imageHeader.biCompression = 0;
                imageHeader.biSizeImage = imgWidth * imgHeight;
                // 2834 pixels per meter is about 72 dots per inch.
                imageHeader.biXPelsPerMeter = 2834;
                imageHeader.biYPelsPerMeter = 2834;
                imageHeader.biClrUsed = 256;
                imageHeader.biClrImportant = 256;
                rawBytes = StructToByte(imageHeader);
                int imageHeaderLen = Marshal.SizeOf(imageHeader);
                count = 0;

                // The info header follows directly after the file header, at offset 14.
                for (i = fileHeaderLen; i < (fileHeaderLen + imageHeaderLen); i++)
                {
                    outdata[i] = rawBytes[count++];
                }

                //--------------------------------------------

                i = 0;
                count = 0;

                RGBQUAD[] rgb = new RGBQUAD[256];

                for (i = 0; i < 256; i++)
                {
                    rgb[i].rgbRed = (byte)i;
                    rgb[i].rgbGreen = (byte)i;
                    rgb[i].rgbBlue = (byte)i;
                    rgb[i].rgbReserved = 255;
                }

                int rgbquadLen = 256 * Marshal.SizeOf(rgb[0]);

                count = 0;

                // Writes the grayscale palette straight into outdata in RGBQUAD byte order (blue,
                // green, red, reserved). Entry n is (n, n, n, 0), so pixel value 0 is black and
                // 255 is white.
                for (i = (fileHeaderLen + imageHeaderLen); i < (rgbquadLen + fileHeaderLen + imageHeaderLen); i += 4)
                {
                    outdata[i] = (byte)count;
                    outdata[i + 1] = (byte)count;
                    outdata[i + 2] = (byte)count++;
                    outdata[i + 3] = 0;
                }

                count = fileHeaderLen + imageHeaderLen + rgbquadLen;

                // Copies the raw rows back to front, each row left to right. With a positive
                // biHeight a BMP stores its bottom row first, so the first raw row is shown at the
                // top. The raw data needs at least length bytes.
                for (i = (int)(length - 1); i >= 0; i--)
                {
                    outdata[count++] = iRawData[i / imgWidth * imgWidth + (imgWidth - 1 - i % imgWidth)];
                }

                //--------------------------------------------

                System.IO.File.WriteAllBytes(filePath, outdata);
                byteArrayToImage(outdata).Dispose();
            }
            catch
            {
            }

            return outdata;
        }


        /// <summary>
        /// Encodes the image in imageformat. ToArray copies out only the bytes written.
        /// </summary>
        public static byte[] imageToByteArray(System.Drawing.Image imageIn, System.Drawing.Imaging.ImageFormat imageformat)
        {
            MemoryStream ms = new MemoryStream();
            imageIn.Save(ms, imageformat);
            return ms.ToArray();
        }

        private static System.Drawing.Image ByteArrayToImage(byte[] b)
        {
            ImageConverter converter = new ImageConverter();
            Image img = (Image)converter.ConvertFrom(b);
            return img;
        }

        private static byte[] ImageToByteArray(Image img)
        {
            ImageConverter converter = new ImageConverter();
            return (byte[])converter.ConvertTo(img, typeof(byte[]));
           
        }

        public static Image byteArrayToImage(byte[] byteArrayIn)
        {
            // GDI+ needs the stream behind Image.FromStream to stay open for the life of the
            // image, so it is not disposed here.
            MemoryStream ms = new MemoryStream(byteArrayIn);
            Image retorno = Image.FromStream(ms);

            return retorno;
        }




    }
}
