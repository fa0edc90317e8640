/*
 * Holds a list of pack items and saves it as JSON encrypted by TCrypt for the OFFLINE purpose. It
 * reads the list back either from a given file or from certpack.cpf in the application base
 * directory. It adds to the local verified template packs each item whose PackGuid is not already
 * there. The load methods show any exception in a message box and return null, and InstallLocal
 * treats null as nothing to install.
 */
using Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Garrora.Data;
using System.Windows.Forms;

namespace NorvaRo.Helpers
{
    public class CertificatePackBuilder
    {
        public List<PackItem> Items { get; set; } = new List<PackItem>();

        public void Save(string filename)
        {
            string s = JsonConvert.SerializeObject(this);
            // Serializing and encrypting happen outside the try, so failures there reach the
            // caller; only a failed write is shown in a message box.
            string crypt = TCrypt.EncryptText(s, TCrypt.ePurpose.OFFLINE, false);

            try
            {
                File.WriteAllText(filename, crypt);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        public static CertificatePackBuilder Load()
        {
            try
            {
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certpack.cpf");
                // A missing file gives null without any message.
                if (File.Exists(path))
                    return Load(path);
                return null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return null;
        }

        public static CertificatePackBuilder Load(string filename)
        {
            try
            {
                string s = File.ReadAllText(filename);
                string json = TCrypt.DecryptText(s, TCrypt.ePurpose.OFFLINE);

                return JsonConvert.DeserializeObject<CertificatePackBuilder>(json);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return null;
        }

        public static void InstallLocal()
        {
            CertificatePackBuilder cpClient = Load();

            if (cpClient != null)
            { 
                // The existing list is read once before the loop and is not refreshed, so two
                // items with the same PackGuid in one pack are both added.
                List<TVerifiedTemplatePack> listExisting = TVerifiedTemplatePack.GetList(false);

                foreach (PackItem pitem in cpClient.Items)
                {
                    TVerifiedTemplatePack etvtpackExisting = listExisting.Find(delegate (TVerifiedTemplatePack o) { return o.PackGuid == pitem.PackGuid; });

                    if (etvtpackExisting == null)
                    {
                        // Only these four fields are copied from the item into the new pack.
                        TVerifiedTemplatePack tvtpackAdded = new TVerifiedTemplatePack { PackGuid = pitem.PackGuid, Client_Title = pitem.Client_Title, BaseColourHex = pitem.BaseColourHex, CertificateGroupID = pitem.CertificateGroupID };

                        tvtpackAdded.Add(false);

                        tvtpackAdded.Update();
                    }
                }
            }
        }
    }
}
