/*
 * Opens a Word document through COM automation in a hidden instance, with alerts off, add-ins
 * unloaded and auto macros disabled, then reads the names of its custom document properties. If
 * either of two marker names is present, it removes document properties and template information
 * and runs the "Custom XML Data" inspector. It then saves and closes the file, reopens it and runs
 * the "Invisible Content" inspector, saving after each step. If neither marker is found, the
 * document is closed without saving. The result is 1 on success and 0 when an exception is caught,
 * and the finally block quits the Word instance.
 */
using System;
using Word = Microsoft.Office.Interop.Word;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using System.Runtime.InteropServices;

namespace OfficeApi
{
    public class DocProp
    {
      

        public int removeWordContents(string file)
        {
            // Status that is returned; it stays 1 unless the catch block sets it to 0.
            int Ok = 1;
            // The interop methods take optional arguments by ref as object, so these boxed values
            // are passed: Missing for defaults, and false or true for flags.
            object missing = System.Reflection.Missing.Value;
            object missvalue = false;
            object missvalue2 = true;
            object filenameParameter = file;
            // The instance is created before the try block, so a failure here reaches the caller
            // instead of producing a 0 result.
            Microsoft.Office.Interop.Word.Application ap = (Microsoft.Office.Interop.Word.Application)System.Activator.CreateInstance(GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046")));
            ap.Visible = false;
            ap.DisplayAlerts = Word.WdAlertLevel.wdAlertsNone;
            ap.AddIns.Unload(false);
            ap.WordBasic.DisableAutoMacros(1);
            // Set when a marker property is found; it decides both whether the cleanup runs and
            // whether the final Close saves.
            bool remove = false;
            try 
            {
                // Positional arguments: the third (ReadOnly) is false so later saves can write
                // back, and the twelfth (Visible) is true.
                Microsoft.Office.Interop.Word.Document doc = ap.Documents.Open(ref filenameParameter
                        , ref missing
                        , ref missvalue
                        , ref missing
                        , ref missing
                        , ref missing
                        , ref missing
                        , ref missing
                        , ref missing
                        , ref missing
                        , ref missing
                        , ref missvalue2
                        , ref missing
                        , ref missing
                        , ref missing
                        , ref missing
                    );


                doc.Activate();
                doc.TrackRevisions = false;
                dynamic prps_o = doc.CustomDocumentProperties;
                // The loop does not stop at the first match; either of the two names is enough to
                // set the flag.
                foreach (dynamic prps_d in prps_o)
                {
                    String nam = prps_d.Name;
                    if (nam == "_KCRefreshContent") remove = true;
                    if (nam == "CDP_CustomizationAssembly") remove = true;
                } 
                if (remove)
                {
                    doc.RemoveDocumentInformation(WdRemoveDocInfoType.wdRDIDocumentProperties);
                    doc.RemoveDocumentInformation(WdRemoveDocInfoType.wdRDITemplate);
                    doc.Save();

                   
                    Microsoft.Office.Core.DocumentInspectors docinspectors = doc.DocumentInspectors;
                    // DocumentInspectors is a 1-based COM collection, which is why the loop runs
                    // from 1 to Count inclusive.
                    for (int i = 1; i <= docinspectors.Count; i++)
                    {
                        Microsoft.Office.Core.DocumentInspector docinspector = docinspectors[i];
                        if (docinspector.Name == "Custom XML Data") 
                        {
                            MsoDocInspectorStatus status = Microsoft.Office.Core.MsoDocInspectorStatus.msoDocInspectorStatusDocOk;
                            string results = "";
                            // Inspect runs before Fix, and a save follows each; the status and
                            // results outputs are overwritten and never read.
                            docinspector.Inspect(out status, out results);
                            doc.Save();
                            docinspector.Fix(out status, out results);
                            doc.Save();
                        }
                    }
                    // SaveChanges is true, so the edits are written to disk before the same path
                    // is opened again for the second inspector.
                    doc.Close(ref missvalue2, ref missing, ref missing);
                    doc = ap.Documents.Open(ref filenameParameter
                    , ref missing
                    , ref missvalue
                    , ref missing
                    , ref missing
                    , ref missing
                    , ref missing
                    , ref missing
                    , ref missing
                    , ref missing
                    , ref missing
                    , ref missvalue2
                    , ref missing
                    , ref missing
                    , ref missing
                    , ref missing
                    );

                    docinspectors = doc.DocumentInspectors;
                    for (int i = 1; i <= docinspectors.Count; i++)
                    {
                        Microsoft.Office.Core.DocumentInspector docinspector = docinspectors[i];
                        if (docinspector.Name == "Invisible Content")
                        {
                            MsoDocInspectorStatus status = Microsoft.Office.Core.MsoDocInspectorStatus.msoDocInspectorStatusDocOk;
                            string results = "";
                            docinspector.Inspect(out status, out results);
                            doc.Save();
                            docinspector.Fix(out status, out results);
                            doc.Save();
                        }
                    }
                }
                // A true flag saves on close after the cleanup; a false flag discards changes, so
                // a file without markers is left as it was.
                if (remove)
                { doc.Close(ref missvalue2, ref missing, ref missing); }
                else
                { doc.Close(ref missvalue, ref missing, ref missing);}

                // Reached only when no exception occurred.
                ap.WordBasic.DisableAutoMacros(0);
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
                Console.WriteLine(err.StackTrace.ToString());
                Ok = 0;
            }
            finally
            {
                // Quit is called with SaveChanges true, and a full garbage collection is forced
                // afterwards.
                ap.Quit(ref missvalue2, ref missing, ref missing);
                System.GC.Collect();
            }
            return Ok;


        }


        public int RemoveAll(string file)
        {
            // Returns the same 1 or 0 status as removeWordContents.
            return (removeWordContents(file));
        }

        /// <summary>
        /// Finds the COM class registered under the CLSID; where there is no COM registry, a loaded
        /// class whose [Guid] is that CLSID.
        /// </summary>
        private static Type GetTypeFromCLSID(Guid clsid)
        {
            Type type = Type.GetTypeFromCLSID(clsid);
            if (type != null)
                return type;
            // Fallback scan over every loaded assembly. It returns the first class, in load order,
            // whose GuidAttribute parses to the CLSID; with no match it returns null, and
            // CreateInstance then throws.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type candidate in assembly.GetTypes())
                    if (candidate.IsClass && candidate.GetCustomAttribute<GuidAttribute>()?.Value is string guid && new Guid(guid) == clsid)
                        return candidate;
            return null;
        }

    }


}
