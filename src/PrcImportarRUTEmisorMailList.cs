/*
 * Loads the XML stored on one ArchivoRUTEmisorMail row, inserts each entry it holds into
 * eFacRUTEmisorMailList, and then sets that row's ArchivoRUTEmisorOk to 1.
 * prcimportarrutemisormaillist selects the row by EmpresaId and ArchivoRUTEmisorMailId under an
 * update lock. It gets the stored file as a temporary file, reads its markup, and fills a
 * collection of SdteFacRUCEmisorMailList_RucEmisoresMailItem. It then runs one insert per item and
 * the flag update. prcimportarrutemisormaillist__default holds these three statements as cursors
 * 0, 1 and 2, in the order executePrivate uses them, and cleanup commits all the changes at once.
 */
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Utils;
using System;
using System.Data;

namespace GeneXus.Programs
{
	using System.Threading;

	public class prcimportarrutemisormaillist : GeneXus.Procedure.GXProcedure
	{
		/// <summary>
		/// With its own context, IsMain is true, so cleanup closes the connections after
		/// committing.
		/// </summary>
		public prcimportarrutemisormaillist()
		{
			context = new GeneXus.Application.GxContext();
			DataStoreUtil.LoadDataStores(context);
			dsDefault = context.GetDataStore("Default");
			IsMain = true;
			context.SetDefaultTheme("Classic");
		}

		/// <summary>
		/// Shares the caller's context and leaves its connections open; the commit in cleanup still
		/// runs on that context.
		/// </summary>
		public prcimportarrutemisormaillist( IGxContext context )
		{
			this.context = context;
			IsMain = false;
			dsDefault = context.GetDataStore("Default");
		}

		public void release( )
		{
		}

		/// <summary>
		/// Nothing is returned, and the caller sees the outcome only through the database and
		/// context.Gx_err.
		/// </summary>
		public void execute( long aP0_empresaID ,
							 long aP1_ArchivoRUTEmisorMailId )
		{
			this.AV11empresaID = aP0_empresaID;
			this.AV12ArchivoRUTEmisorMailId = aP1_ArchivoRUTEmisorMailId;
			initialize();
			executePrivate();
		}

		/// <summary>
		/// A fresh instance with its own context, set up from the caller's, runs the import on a
		/// thread-pool worker while the caller continues.
		/// </summary>
		public void executeSubmit( long aP0_empresaID ,
								   long aP1_ArchivoRUTEmisorMailId )
		{
			prcimportarrutemisormaillist objprcimportarrutemisormaillist;
			objprcimportarrutemisormaillist = new prcimportarrutemisormaillist();
			objprcimportarrutemisormaillist.AV11empresaID = aP0_empresaID;
			objprcimportarrutemisormaillist.AV12ArchivoRUTEmisorMailId = aP1_ArchivoRUTEmisorMailId;
			objprcimportarrutemisormaillist.context.SetSubmitInitialConfig(context);
			objprcimportarrutemisormaillist.initialize();
			System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( executePrivateCatch ), objprcimportarrutemisormaillist);
		}

		/// <summary>
		/// The exception is logged under "Design" and thrown again on the worker thread.
		/// </summary>
		private void executePrivateCatch(object stateInfo)
		{
			{
				try
				{
					((prcimportarrutemisormaillist)stateInfo).executePrivate();
				}
				catch ( Exception e)
				{
					GeneXus.Utils.GXUtil.SaveToEventLog("Design", e);
					throw e;
				}
			}
		}

		private void executePrivate( )
		{
			/* Using cursor P00272 */
			pr_default.execute(0, new Object[] {AV11empresaID, AV12ArchivoRUTEmisorMailId});
			// The select matches a full key and the body ends with a break, so it runs at most
			// once. If no row matches, nothing is inserted or flagged, and cleanup only commits.
			while ( (pr_default.getStatus(0) != 101) )
			{
				A268ArchivoRUTEmisorMailId = P00272_A268ArchivoRUTEmisorMailId[0];
				A1EmpresaId = P00272_A1EmpresaId[0];
				A271ArchivoRUTEmisorOk = P00272_A271ArchivoRUTEmisorOk[0];
				A269ArchivoRUTEmisorArchivo = P00272_A269ArchivoRUTEmisorArchivo[0];
				// The reader opens the temporary file that holds this row's stored XML, and closes
				// it once the markup is read.
				AV8xmlreader.Open(A269ArchivoRUTEmisorArchivo);
				// Read moves to the first node so that ReadRawXML returns the file's markup from
				// there; the reader is then closed before parsing.
				AV8xmlreader.Read();
				AV13xml = AV8xmlreader.ReadRawXML();
				AV8xmlreader.Close();
				// Item elements named "RucEmisoresMail.RucEmisoresMailItem" are renamed to
				// "RucEmisoresMailItem" before FromXml parses the text into the collection.
				AV13xml = StringUtil.StringReplace( AV13xml, "RucEmisoresMail.RucEmisoresMailItem", "RucEmisoresMailItem");
				AV9eFacRUCEmisorMailList.FromXml(AV13xml, "");
				AV17GXV1 = 1;
				// Collection indexes start at 1 and run up to Count inclusive. An empty list
				// inserts nothing, but the file row is still flagged.
				while ( AV17GXV1 <= AV9eFacRUCEmisorMailList.Count )
				{
					AV10eFacRUCEmisorMailListItem = ((SdteFacRUCEmisorMailList_RucEmisoresMailItem)AV9eFacRUCEmisorMailList.Item(AV17GXV1));
					// The item's fields become the insert parameters: the Ruc value goes into a
					// Char(12) column, and the name and mail go into VarChar(200) columns.
					A264eFacRUTEmisorDocNro = AV10eFacRUCEmisorMailListItem.gxTpr_Ruc;
					A265eFacRUTEmisorDenominacion = AV10eFacRUCEmisorMailListItem.gxTpr_Denominacion;
					A266eFacRUTEmisorFchIni = AV10eFacRUCEmisorMailListItem.gxTpr_Fecha_inicio;
					A267eFacRUTEmisorMail = AV10eFacRUCEmisorMailListItem.gxTpr_Mail;
					/* Using cursor P00273 */
					pr_default.execute(1, new Object[] {A264eFacRUTEmisorDocNro, A265eFacRUTEmisorDenominacion, A266eFacRUTEmisorFchIni, A267eFacRUTEmisorMail});
					// The insert cursor is closed after each row, and the smart cache is told that
					// eFacRUTEmisorMailList changed.
					pr_default.close(1);
					dsDefault.SmartCacheProvider.SetUpdated("eFacRUTEmisorMailList");
					// Status 1 sets Gx_err to 1 with the GXM_noupdate message; otherwise both are
					// cleared. The loop goes on either way, so after the loop they reflect only
					// the last item.
					if ( (pr_default.getStatus(1) == 1) )
					{
						context.Gx_err = 1;
						Gx_emsg = context.GetMessage( "GXM_noupdate", "");
					}
					else
					{
						context.Gx_err = 0;
						Gx_emsg = "";
					}
					AV17GXV1 = AV17GXV1+1;
				}
				// The flag is set to 1 whatever the insert statuses were, and it is written with
				// the same EmpresaId and id the select returned.
				A271ArchivoRUTEmisorOk = 1;
				/* Using cursor P00274 */
				pr_default.execute(2, new Object[] {A271ArchivoRUTEmisorOk, A1EmpresaId, A268ArchivoRUTEmisorMailId});
				pr_default.close(2);
				dsDefault.SmartCacheProvider.SetUpdated("ArchivoRUTEmisorMail");
				if (true) break;
			}
			pr_default.close(0);
			cleanup();
		}

		public void cleanup( )
		{
			// A single commit covers every insert and the flag update. It is reached only through
			// this call at the end of executePrivate.
			context.CommitDataStores("prcImportarRUTEmisorMailList");
			CloseOpenCursors();
			if (IsMain)
			{
				context.CloseConnections();
			}
			exitApplication();
		}

		protected void CloseOpenCursors()
		{
		}

		public override void initialize( )
		{
			P00272_A268ArchivoRUTEmisorMailId = new long[1] ;
			P00272_A1EmpresaId = new long[1] ;
			P00272_A271ArchivoRUTEmisorOk = new short[1] ;
			// This buffer receives the path of the temporary file that getResults writes the
			// stored column into.
			P00272_A269ArchivoRUTEmisorArchivo = new string[] {""} ;
			A269ArchivoRUTEmisorArchivo = "";
			// The reader resolves files against the application's physical path.
			AV8xmlreader = new GeneXus.XML.GXXMLReader( context.GetPhysicalPath());
			AV13xml = "";
			// The collection is told its item type and namespace, so that FromXml can build
			// SdteFacRUCEmisorMailList_RucEmisoresMailItem objects.
			AV9eFacRUCEmisorMailList = new GxObjectCollection( context, "eFacRUCEmisorMailList.RucEmisoresMailItem", "http://cfe.dgi.gub.uy", "SdteFacRUCEmisorMailList_RucEmisoresMailItem", "GeneXus.Programs");
			AV10eFacRUCEmisorMailListItem = new SdteFacRUCEmisorMailList_RucEmisoresMailItem(context);
			A264eFacRUTEmisorDocNro = "";
			A265eFacRUTEmisorDenominacion = "";
			A266eFacRUTEmisorFchIni = DateTime.MinValue;
			A267eFacRUTEmisorMail = "";
			Gx_emsg = "";
			// Only cursor 0 gets result buffers; cursors 1 and 2 are an insert and an update, and
			// they return no columns.
			pr_default = new GeneXus.Data.NTier.DataStoreProvider(context, new prcimportarrutemisormaillist__default(),
				new Object[][] {
					new Object[] {
					P00272_A268ArchivoRUTEmisorMailId, P00272_A1EmpresaId, P00272_A271ArchivoRUTEmisorOk, P00272_A269ArchivoRUTEmisorArchivo
					}
					, new Object[] {
					}
					, new Object[] {
					}
				}
			);
			context.Gx_err = 0;
		}

		private short A271ArchivoRUTEmisorOk ;
		private int AV17GXV1 ;
		private long AV11empresaID ;
		private long AV12ArchivoRUTEmisorMailId ;
		private long A268ArchivoRUTEmisorMailId ;
		private long A1EmpresaId ;
		private string A264eFacRUTEmisorDocNro ;
		private string Gx_emsg ;
		private string AV13xml ;
		private string A265eFacRUTEmisorDenominacion ;
		private string A267eFacRUTEmisorMail ;
		private DateTime A266eFacRUTEmisorFchIni ;
		private string A269ArchivoRUTEmisorArchivo ;
		private IDataStoreProvider pr_default ;
		private long[] P00272_A268ArchivoRUTEmisorMailId ;
		private long[] P00272_A1EmpresaId ;
		private short[] P00272_A271ArchivoRUTEmisorOk ;
		private string[] P00272_A269ArchivoRUTEmisorArchivo ;
		private GeneXus.XML.GXXMLReader AV8xmlreader ;
		private IGxDataStore dsDefault ;
		[ObjectCollection(ItemType=typeof( SdteFacRUCEmisorMailList_RucEmisoresMailItem ))]
		private IGxCollection AV9eFacRUCEmisorMailList ;
		private SdteFacRUCEmisorMailList_RucEmisoresMailItem AV10eFacRUCEmisorMailListItem ;
	}

	public class prcimportarrutemisormaillist__default : GeneXus.Data.NTier.DataStoreHelperBase, GeneXus.Data.NTier.IDataStoreHelper
	{
		/// <summary>
		/// Static, so all instances share the three definitions, which are built on first use.
		/// </summary>
		private static GeneXus.Data.NTier.ADO.CursorDef[] def;
		public GeneXus.Data.NTier.ICursor[] getCursors()
		{
			cursorDefinitions();
			GeneXus.Data.NTier.ADO.Cursor[] cursors = new GeneXus.Data.NTier.ADO.Cursor[3];
			cursors[0] = new GeneXus.Data.NTier.ADO.ForEachCursor(def[0]);
			cursors[1] = new GeneXus.Data.NTier.ADO.UpdateCursor(def[1]);
			cursors[2] = new GeneXus.Data.NTier.ADO.UpdateCursor(def[2]);
			return cursors;
		}

		private void cursorDefinitions()
		{
			if (def == null)
			{
				Object[] prmP00272;
				 prmP00272 = new Object[] {
				new Object[] {"@AV11empresaID",SqlDbType.Decimal,18,0} ,
				new Object[] {"@AV12ArchivoRUTEmisorMailId",SqlDbType.Decimal,12,0}
				};
				Object[] prmP00273;
				 prmP00273 = new Object[] {
				new Object[] {"@eFacRUTEmisorDocNro",SqlDbType.Char,12,0} ,
				new Object[] {"@eFacRUTEmisorDenominacion",SqlDbType.VarChar,200,0} ,
				new Object[] {"@eFacRUTEmisorFchIni",SqlDbType.DateTime,8,0} ,
				new Object[] {"@eFacRUTEmisorMail",SqlDbType.VarChar,200,0}
				};
				Object[] prmP00274;
				 prmP00274 = new Object[] {
				new Object[] {"@ArchivoRUTEmisorOk",SqlDbType.SmallInt,1,0} ,
				new Object[] {"@EmpresaId",SqlDbType.Decimal,18,0} ,
				new Object[] {"@ArchivoRUTEmisorMailId",SqlDbType.Decimal,12,0}
				};
				// UPDLOCK holds an update lock on the selected row until the transaction ends, so
				// the lock covers the later flag update and the commit.
				def= new GeneXus.Data.NTier.ADO.CursorDef[] {
				new GeneXus.Data.NTier.ADO.CursorDef("P00272", "SELECT [ArchivoRUTEmisorMailId], [EmpresaId], [ArchivoRUTEmisorOk], [ArchivoRUTEmisorArchivo] FROM [ArchivoRUTEmisorMail] WITH (UPDLOCK) WHERE [EmpresaId] = @AV11empresaID and [ArchivoRUTEmisorMailId] = @AV12ArchivoRUTEmisorMailId ORDER BY [EmpresaId], [ArchivoRUTEmisorMailId] ",true, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP00272, 1,0,true,true )
				,new GeneXus.Data.NTier.ADO.CursorDef("P00273", "INSERT INTO [eFacRUTEmisorMailList] ([eFacRUTEmisorDocNro], [eFacRUTEmisorDenominacion], [eFacRUTEmisorFchIni], [eFacRUTEmisorMail]) VALUES (@eFacRUTEmisorDocNro, @eFacRUTEmisorDenominacion, @eFacRUTEmisorFchIni, @eFacRUTEmisorMail)", GxErrorMask.GX_NOMASK,prmP00273)
				,new GeneXus.Data.NTier.ADO.CursorDef("P00274", "UPDATE [ArchivoRUTEmisorMail] SET [ArchivoRUTEmisorOk]=@ArchivoRUTEmisorOk  WHERE [EmpresaId] = @EmpresaId AND [ArchivoRUTEmisorMailId] = @ArchivoRUTEmisorMailId", GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK,prmP00274)
				};
			}
		}

		public void getResults( int cursor ,
                                IFieldGetter rslt ,
                                Object[] buf )
		{
			switch ( cursor )
			{
				// Column 4 is written to a temporary file with extension "tmp", and its path is
				// stored in buf[3].
				case 0 :
					((long[]) buf[0])[0] = rslt.getLong(1);
					((long[]) buf[1])[0] = rslt.getLong(2);
					((short[]) buf[2])[0] = rslt.getShort(3);
					((string[]) buf[3])[0] = rslt.getBLOBFile(4, "tmp", "");
					return;
			}
		}

		public void setParameters( int cursor ,
			                        IFieldSetter stmt ,
			                        Object[] parms )
		{
			switch ( cursor )
			{
				// The parameter order must follow the object arrays that executePrivate passes for
				// each cursor index.
				case 0 :
					stmt.SetParameter(1, (long)parms[0]);
					stmt.SetParameter(2, (long)parms[1]);
					return;
				case 1 :
					stmt.SetParameter(1, (string)parms[0]);
					stmt.SetParameter(2, (string)parms[1]);
					stmt.SetParameter(3, (DateTime)parms[2]);
					stmt.SetParameter(4, (string)parms[3]);
					return;
				case 2 :
					stmt.SetParameter(1, (short)parms[0]);
					stmt.SetParameter(2, (long)parms[1]);
					stmt.SetParameter(3, (long)parms[2]);
					return;
			}
		}

	}

}
