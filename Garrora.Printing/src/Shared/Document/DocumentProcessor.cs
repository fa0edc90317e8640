/*
 * Builds a print package's final page set by running an ordered list of passes, each a method that
 * takes the processor and the package. Callers register passes with AddPass, then call Process,
 * which runs them in registration order and times each one. The passes reset table binder start
 * indices, copy styles, images and templates into OutputDocument, and set visibility from table
 * row counts. They also expand list-bound pages into one copy per list item and load font packs.
 * Page expansion edits package.Document.Pages in place and marks each list binder it uses as
 * assigned.
 */
using Garrora.Printing.Binding;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Garrora.Printing.Shared.Document
{
    public class DocumentProcessor
    {
        /// <summary>
        /// OutputDocument starts empty and is filled by LayoutPass.
        /// </summary>
        public DocumentOutline Template { get; private set; }
        public DocumentOutline OutputDocument { get; private set; }

        private PrintEngine Engine { get; set; }
        private PrintEngine.PrintPackage Package { get; set; }

        public List<DocumentPass> Passes { get; set; } = new List<DocumentPass>();

        public DocumentProcessor(DocumentOutline Template, PrintEngine engine, PrintEngine.PrintPackage package)
        {
            Package = package;
            Engine = engine;
            this.Template = Template;
            this.OutputDocument = new DocumentOutline();
        }

        public void AddPass(PassDelegate passDelegate)
        {

            // Storing the delegate's Invoke makes PassMethod.Target the PassDelegate itself, which
            // Timing relies on to read the pass name.
            DocumentPass p = new DocumentPass()
            {
                PassMethod = passDelegate.Invoke
            };

            Passes.Add(p);

        }

        public void Process()
        {
            foreach (DocumentPass p in Passes)
            {
                // Passes with no method are skipped and keep their default Start and End values.
                if (p.PassMethod != null)
                {
                    p.Start = DateTime.Now;
                    p.PassMethod(this, this.Package);
                    p.End = DateTime.Now;
                }
            }

        }


        /// <summary>
        /// Walks the entity tree depth first, resetting StartIndex to 0 on every table with a
        /// binder at any depth.
        /// </summary>
        private void ResetTableBinderStartIndexOnEntity(Entity e)
        {
            TableEntity t = e as TableEntity;
            if (t != null)
            {
                if (t.TableBinder != null) t.TableBinder.StartIndex = 0;
            }
            foreach (Entity child in e.Children) ResetTableBinderStartIndexOnEntity(child);
        }


        public void ResetTableBindersStartIndex(DocumentProcessor processor, PrintEngine.PrintPackage package)
        {
            foreach (PageEntity page in package.Document.AllPages)
            {
                foreach (Entity e in page.Children)
                {
                    ResetTableBinderStartIndexOnEntity(e);
                }
            }
        }

        public void LayoutPass(DocumentProcessor processor, PrintEngine.PrintPackage package)
        {


            // These calls append to OutputDocument's lists, so running the pass twice lists each
            // style, image and template twice.
            foreach (StyleComponent s in package.Document.Styles) OutputDocument.Styles.Add(s);
            foreach (ImageResource r in package.Document.ImageResources) OutputDocument.ImageResources.Add(r);

            foreach (ComponentTemplate c in package.Document.ComponentTemplates)
                OutputDocument.ComponentTemplates.Add(c);

        }

        public void VisiblbilityPass(DocumentProcessor processor, PrintEngine.PrintPackage package)
        {
            // process all the tables with hide on not data present property
            List<TableEntity> tables = package.Document.FindByType<TableEntity>();

            foreach (TableEntity table in tables)
            {
                if (table.HideWhenNotDataPresent)
                {
                    // Each listed entity is shown only when the table has a binder with TotalRows
                    // above 0, and is hidden otherwise, including when there is no binder. IDs
                    // that match no entity are skipped.
                    foreach (string eId in table.EntitiesToHide)
                    {
                        Entity e = package.Document.FindByID(eId);
                        if (e != null)
                        {
                            e.Visible = (table.TableBinder != null) ? table.TableBinder.TotalRows > 0 : false;
                        }
                    }
                }
            }

        }

        public void ParentSetter(DocumentProcessor processor, PrintEngine.PrintPackage package)
        {

            foreach (PageEntity page in package.Document.Pages)
            {
                page.SetParent(null);
            }
        }


        public void CreateBindidingPages(DocumentProcessor processor, PrintEngine.PrintPackage package)
        {
            // A page takes part only if it names a list in PageBindingProperty. Each group name is
            // collected once, in the order first seen.
            List<PageEntity> BindingPages = package.Document.Pages.FindAll((PageEntity o) => { return !string.IsNullOrWhiteSpace(o.PageBindingProperty); });
            List<string> Groups = new List<string>();
            foreach (PageEntity e in BindingPages)
            {

                if (!string.IsNullOrWhiteSpace(e.PageGroup))
                {
                    if (!Groups.Contains(e.PageGroup)) Groups.Add(e.PageGroup);

                    
                }

            }
            if (BindingPages.Count > 0)
            {
                List<PageEntity> ListPages = new List<PageEntity>();
                // Grouped binding pages are copied group by group here; binding pages with no
                // group are copied one by one below.
                if(Groups.Count > 0)
                {
                    foreach(string eGroup in Groups)
                    {
                        // The list is cleared for each group because otherwise the previous
                        // group's copies would be inserted again.
                        ListPages.Clear();

                        List<PageEntity> bindingPagesWithGroup = package.Document.Pages.FindAll((PageEntity o) => { return o.PageGroup == eGroup; });

                        // The whole group is removed, and its copies go in at the index the
                        // group's first page had.
                        int index = package.Document.Pages.IndexOf(bindingPagesWithGroup[0]);
                        package.Document.Pages.RemoveAll((PageEntity o) => { return o.PageGroup == eGroup; });

                        // Takes the first unassigned binder with this list name and marks it, so
                        // the next page or group bound to the same name gets the next binder.
                        TemplateListBinder listBinder = this.Package.ListBinders.Find((TemplateListBinder o) => { return o.ListName == bindingPagesWithGroup[0].PageBindingProperty && o.Assigned == false; });
                        listBinder.Assigned = true;

                        int pageIndex = 0;
                        // Copies are made item by item, page by page within each item. For
                        // example, pages A and B over a 3-item list give A0 B0 A1 B1 A2 B2. An
                        // empty list removes the group and leaves nothing in its place.
                        foreach (object o in listBinder.BindingObject)
                        {

                            foreach (PageEntity p in bindingPagesWithGroup)
                            {

                                using (MemoryStream ms = new MemoryStream())
                                {
                                    XmlSerializer xserial = new XmlSerializer(typeof(PageEntity));

                                    xserial.Serialize(ms, p);
                                    ms.Seek(0, SeekOrigin.Begin);
                                    PageEntity np = (PageEntity)xserial.Deserialize(ms);

                                    np.PageGUID = Guid.NewGuid().ToString();
                                    // ChildBinders must hold at least as many entries as
                                    // BindingObject yields, since pageIndex indexes it directly.
                                    np.RepeatingListBinder = listBinder.ChildBinders[pageIndex];
                                    np.RepeatingPageIndex = pageIndex;
                                    ListPages.Add(np);


                                }
                            }
                            pageIndex++;
                        }
                        
                     

                        // insert them
                        package.Document.Pages.InsertRange(index, ListPages);
                        

                    }
                }
                {
                    // This block runs after any grouped copies and handles only binding pages with
                    // no group.
                    foreach (PageEntity bp in BindingPages.FindAll((PageEntity o) => { return string.IsNullOrWhiteSpace(o.PageGroup); }))
                    {
                        if (Package.ListBinders != null)
                        {
                            TemplateListBinder listBinder = Package.ListBinders.Find((o) => { return o.ListName == bp.PageBindingProperty && o.Assigned == false; });
                            if (listBinder != null)
                            {
                                listBinder.Assigned = true;
                                // The template page is removed, and the copies are inserted at
                                // rising indices so they keep list order in its place. An empty
                                // list leaves no page.
                                int index = package.Document.Pages.IndexOf(bp);
                                package.Document.Pages.Remove(bp);

                                int pageIndex = 0;

                                using (MemoryStream ms = new MemoryStream())
                                {
                                    // The page is serialized once and deserialized once per item,
                                    // and seeking back to 0 lets each read start at the beginning
                                    // of the stream.
                                    XmlSerializer xserial = new XmlSerializer(typeof(PageEntity));

                                    xserial.Serialize(ms, bp);

                                    foreach (object o in listBinder.BindingObject)
                                    {
                                        ms.Seek(0, SeekOrigin.Begin);
                                        PageEntity p = (PageEntity)xserial.Deserialize(ms);

                                        p.PageGUID = Guid.NewGuid().ToString();
                                        // Unlike the grouped path, the child binder comes from
                                        // GetChild rather than by index.
                                        p.RepeatingListBinder = listBinder.GetChild();
                                        p.RepeatingPageIndex = pageIndex;
                                        package.Document.Pages.Insert(index, p);
                                        index++;
                                        pageIndex++;
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

        public void InitialiseFontsPass(DocumentProcessor processor, PrintEngine.PrintPackage package)
        {
            // Packs are read from FontPacks under the application startup path, or under
            // ServerWorkingDirectory in a web context.
            string startupPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "FontPacks");

            if (PrintEngine.IsWebContext)
            {
                startupPath = Path.Combine(PrintEngine.ServerWorkingDirectory, "FontPacks");
            }


            foreach (string s in package.Document.FontPackNames)
            {
                string packPath = Path.Combine(startupPath, s);
                // Missing files, and packs that load as null, are skipped without error.
                if (File.Exists(packPath))
                {
                    FontUtils.FontPack pack = FontUtils.FontPackSerialiser.Load(packPath);
                    if (pack != null)
                    {
                        PrintEngine.LoadFontPack(pack);
                    }
                   
                }

            }

        }

        public delegate void PassDelegate(DocumentProcessor processor, PrintEngine.PrintPackage package);


    }

    public class DocumentPass
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public Action<DocumentProcessor, PrintEngine.PrintPackage> PassMethod { get; set; }

        public string Timing()
        {   

            // Reports the pass name and elapsed time, for example "LayoutPass -->
            // 00:00:00.0150000". It requires PassMethod to have been set through AddPass.
            return $"{((Delegate)(PassMethod.Target)).Method.Name.ToString()} --> {(End - Start)}";

        }





    }
}
