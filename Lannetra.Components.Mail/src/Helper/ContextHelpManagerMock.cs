/*
 * Supplies ContextHelpHelper with a fixed in-memory set of help items when UseMock is set, in
 * place of the COM context help manager. Only GetHelpItemXml and HasHelpItem read data, both from
 * one dictionary keyed by help item id. Every other interface method throws
 * NotImplementedException, and the properties just hold what is assigned. No stop-switch item is
 * in the dictionary, so under the mock the factory still builds the Graph sender.
 */
using System;
using System.Collections.Generic;
using LxContextHelpManagerLib;

namespace Lannetra.Components.Mail.Helper
{
    public class ContextHelpManagerMock : ILXContextHelpManager
    {
        /// <summary>
        /// Keys are help item ids, matched case-sensitively by the default comparer. Values are the
        /// XML that GetHelpItemXml returns verbatim: a helpitem root whose child elements
        /// GetHelpItemValue reads by name.
        /// </summary>
        private readonly Dictionary<string, string> _helpItems = new Dictionary<string, string>
        {
            {
                "Lannetra.Components.MicrosoftGraph.ClientId",
                "<helpitem>\r\n  <dialogid>Lannetra.Components.MicrosoftGraph.ClientId</dialogid>\r\n  <value></value>\r\n</helpitem>"
            },
        };

        /// <summary>
        /// lFlags is ignored. An unknown id returns null, which GetHelpItemValue passes on as null
        /// through its IsNullOrEmpty check.
        /// </summary>
        public string GetHelpItemXml( string bstrIndex, int lFlags )
        {
            if ( !_helpItems.TryGetValue( bstrIndex, out var result ) )
                return null;

            return result;
        }

        /// <summary>
        /// Answers 0 for unknown ids and 42 for known ones; ContextHelpHelper only tests for
        /// non-zero.
        /// </summary>
        public int HasHelpItem( string bstrHelpItemID )
        {
            if ( !_helpItems.ContainsKey( bstrHelpItemID ) )
                return 0;

            return 42;
        }

        /// <summary>
        /// Help files are never loaded here; every item comes from the dictionary above.
        /// </summary>
        public void ReadHelpFile( string XMLPath )
        {
            throw new NotImplementedException();
        }

        public string GetHelpFile()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Dialog registration throws. ContextHelpHelper calls only HasHelpItem and GetHelpItemXml
        /// on its manager.
        /// </summary>
        public void RegisterDialog( int hWnd, string ID )
        {
            throw new NotImplementedException();
        }

        public void RegisterDialogEx( int hWnd, string ID, int MaxHeight, int MinWidth, int Flags )
        {
            throw new NotImplementedException();
        }

        public void AddModuleSearchPath( string bstrSearchPath, int Recursive )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Node-based lookup throws even for ids that are in the dictionary; only the XML string
        /// form is served.
        /// </summary>
        public object GetHelpItemNode( string ID )
        {
            throw new NotImplementedException();
        }

        public void AddNamedScriptItem( string Name, object ScriptItem )
        {
            throw new NotImplementedException();
        }

        public void SetDefaultHTMLFile( string HtmlFilePath )
        {
            throw new NotImplementedException();
        }

        public string GetDefaultHTMLFile()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The ref arguments are left as passed because the method throws before touching them.
        /// </summary>
        public void RegisterKeyboardFunc( uint Flags, uint Key, ref int KeyFunc, ref int Param )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Portal application info can be neither stored nor read back through the mock; both
        /// directions throw.
        /// </summary>
        public void SetPortalApplicationInfo( object pPortalApplicationInfo )
        {
            throw new NotImplementedException();
        }

        public string GetUrl( int lSelect )
        {
            throw new NotImplementedException();
        }

        public void SetApplicationValue( string bstrSelect, string bstrValue )
        {
            throw new NotImplementedException();
        }

        public string GetApplicationValue( string bstrSelect )
        {
            throw new NotImplementedException();
        }

        public void SearchForHelp( string bstrSearchPhrase )
        {
            throw new NotImplementedException();
        }

        public void SearchForHelpEx( string bstrSearchPhrase, int lMode, string bstrHelpFile, string bstrBasicLink )
        {
            throw new NotImplementedException();
        }

        public void OpenApplicationLink( int lLinkType, string bstrLink )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Online state queries throw instead of reporting offline, so code probing connectivity
        /// through the mock fails at the call.
        /// </summary>
        public int IsOnline()
        {
            throw new NotImplementedException();
        }

        public void RefreshOnlineState()
        {
            throw new NotImplementedException();
        }

        public object CreateXmlHttpRequest()
        {
            throw new NotImplementedException();
        }

        public string GetXmlByHttpRequest( string bstrUrl )
        {
            throw new NotImplementedException();
        }

        public void UseWebAccessAsProxy()
        {
            throw new NotImplementedException();
        }

        public object GetPortalApplicationInfo()
        {
            throw new NotImplementedException();
        }

        public void CleanUp()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The IsDebug, IsPlus and IsUpdate flag queries throw instead of returning 0.
        /// </summary>
        public int IsDebug()
        {
            throw new NotImplementedException();
        }

        public int IsPlus()
        {
            throw new NotImplementedException();
        }

        public int IsUpdate()
        {
            throw new NotImplementedException();
        }

        public void InvokeAppAction( string __MIDL__ILXContextHelpManager0000 )
        {
            throw new NotImplementedException();
        }

        public int IsOfficeMode()
        {
            throw new NotImplementedException();
        }

        public void SetUserAllowedOnlineDetection( int newVal )
        {
            throw new NotImplementedException();
        }

        public int GetUserAllowedOnlineDetection()
        {
            throw new NotImplementedException();
        }

        public void ShowIDeskContent( string bstrProtocol, string bstrPIOffline, string bstrPIOnline, string bstrHI )
        {
            throw new NotImplementedException();
        }

        public void ShowBusinessPortal()
        {
            throw new NotImplementedException();
        }

        public string GetSearchSuggest( string bstrSearchTerm )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A method that throws need not assign its out parameter, so lState is never set.
        /// </summary>
        public string GetWebContent( string url, out int lState )
        {
            throw new NotImplementedException();
        }

        public void DebugOut( int lType, string szMessage )
        {
            throw new NotImplementedException();
        }

        public void SetDebug( int newVal )
        {
            throw new NotImplementedException();
        }

        public void SetContextHelpAutoOpenNextTimeState( int newState )
        {
            throw new NotImplementedException();
        }

        public int CheckNavigationError( string bstrUrl )
        {
            throw new NotImplementedException();
        }

        public string ReplaceTags( string bstrUrl )
        {
            throw new NotImplementedException();
        }

        public void SetUserWantsDirectOfflineHelp( int newVal )
        {
            throw new NotImplementedException();
        }

        public int GetUserWantsDirectOfflineHelp()
        {
            throw new NotImplementedException();
        }

        public int OpenInternetConnection()
        {
            throw new NotImplementedException();
        }

        public int EvaluateVersionCondition( object pVersionNode )
        {
            throw new NotImplementedException();
        }

        public void OpenPortalWindowIDesk( string bstrLannetraIndex )
        {
            throw new NotImplementedException();
        }

        public int IsExternalUrl( string bstrUrl )
        {
            throw new NotImplementedException();
        }

        public void PositionCollisionFree()
        {
            throw new NotImplementedException();
        }

        public void ShowContextDlg()
        {
            throw new NotImplementedException();
        }

        public void OpenBusinessPortal( string url )
        {
            throw new NotImplementedException();
        }

        public void ShowHelpAndNews( int hWnd, string ID )
        {
            throw new NotImplementedException();
        }

        public void ShowHelpAndNewsForActiveView()
        {
            throw new NotImplementedException();
        }

        public void OpenBusinessPortalEx( int hwndOwner, string url, int bModal )
        {
            throw new NotImplementedException();
        }

        public void OpenPortalWindowFAQ( string bstrIndex )
        {
            throw new NotImplementedException();
        }

        public void OpenPortalWindowTopThema( string bstrIndex )
        {
            throw new NotImplementedException();
        }

        public void OpenPortalWindowService( string bstrIndex )
        {
            throw new NotImplementedException();
        }

        public void OpenBrowserLink( string bstrUrl )
        {
            throw new NotImplementedException();
        }

        public int GetOption( string bstrSelect )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The debug settings dialog cannot be shown; the call throws before any UI work.
        /// </summary>
        public void ShowDebugSettingsDialog( DebugDialog debugDialogNumber )
        {
            throw new NotImplementedException();
        }

        public void SetPortalInfoXml( string portalInfoXml )
        {
            throw new NotImplementedException();
        }

        public string GetPortalInfoXml()
        {
            throw new NotImplementedException();
        }

        public void OpenBusinessPortalPostData( int hwndOwner, string url, string postData, int bModal )
        {
            throw new NotImplementedException();
        }

        public void OpenPortalWindowHelpcode( string bstrIndex )
        {
            throw new NotImplementedException();
        }

        public int ShowBlockingHelpAndNews( int hwndOwner, string bstrIndex )
        {
            throw new NotImplementedException();
        }

        public int IsBlockingHelpAndNewsActive( int hwndOwner, string bstrIndex )
        {
            throw new NotImplementedException();
        }

        public int IsMarkedAsRead()
        {
            throw new NotImplementedException();
        }

        public string GetContextIdForActiveView()
        {
            throw new NotImplementedException();
        }

        public string GetContextIdForHWND( int hwndSpecified )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Displayed state is not derived from the dictionary; this throws even for known ids.
        /// </summary>
        public int IsHelpItemDisplayed( string bstrHelpItemID )
        {
            throw new NotImplementedException();
        }

        public void SetHelpItemDisplayed( string bstrHelpItemID, int lState )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Read markers are not tracked; both the query and the setter below throw for any id.
        /// </summary>
        public int IsMarkedAsReadById( string bstrHelpItemID )
        {
            throw new NotImplementedException();
        }

        public void SetMarkedAsReadStateById( string bstrHelpItemID, int lMarkedState )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The extended loader throws like ReadHelpFile, so no directories are ever read.
        /// </summary>
        public void ReadHelpFileEx( string rofDirectory, string downloadDirectory, string configDirectory, string lxContextHelpFileName,
            int isMainApplication )
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Telemetry setup throws; FactoryMailSender telemetry goes through its own Telemetry
        /// instance, not this manager.
        /// </summary>
        public void InitializeTelemetry(int daysSinceInstallation, string dataBaseId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The settable properties are plain auto-properties with no side effects; each reads 0 or
        /// null until assigned.
        /// </summary>
        public int ShowPortalItem { get; set; }
        public int IDeskContentMode { get; set; }
        public int UseLisa { get; set; }
        public string HtmlPath { get; set; }
        public string LocalhelpXmlPath { get; set; }
        public string LocalhelpHtmlFile { get; set; }
        public string LocalPortalPath { get; set; }
        public int MarginTop { get; set; }
        public int MarginRight { get; set; }
        public int ApplicationWindow { get; set; }
        public int DebugOutputType { get; set; }
        /// <summary>
        /// Get-only with no initializer or constructor, so this always reads 0.
        /// </summary>
        public int CheckNewsInterval { get; }
    }
}
