/*
 * Returns the next free ArchivoRUTEmisorMailId for one company: it reads the company's highest
 * existing id and adds one, or returns 1 when the company has no rows. getarchivorutemisorid
 * drives the call: execute stores the input, initialize binds result buffers to a data-store
 * provider, and executePrivate runs the single query and computes the value.
 * getarchivorutemisorid__default supplies the SQL and maps the parameter and the result columns by
 * position. The read uses NOLOCK and takes no lock.
 */
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using System;
using System.Data;

namespace GeneXus.Programs
{
	public class getarchivorutemisorid : GeneXus.Procedure.GXProcedure
	{
		/// <summary>
		/// With its own context, IsMain is true, so cleanup also closes the database connections.
		/// </summary>
		public getarchivorutemisorid()
		{
			context = new GeneXus.Application.GxContext();
			DataStoreUtil.LoadDataStores(context);
			dsDefault = context.GetDataStore("Default");
			IsMain = true;
			context.SetDefaultTheme("Classic");
		}

		/// <summary>
		/// Runs inside a caller's context; IsMain is false, so cleanup leaves the caller's
		/// connections open.
		/// </summary>
		public getarchivorutemisorid( IGxContext context )
		{
			this.context = context;
			IsMain = false;
			dsDefault = context.GetDataStore("Default");
		}

		public void release( )
		{
		}

		/// <summary>
		/// initialize must run before executePrivate, because it creates pr_default and the buffers
		/// the cursor fills.
		/// </summary>
		public void execute( long aP0_EmpresaId ,
							 out long aP1_ArchivoRUTEmisorMailId )
		{
			this.AV8EmpresaId = aP0_EmpresaId;
			this.AV10ArchivoRUTEmisorMailId = 0 ;
			initialize();
			executePrivate();
			aP1_ArchivoRUTEmisorMailId=this.AV10ArchivoRUTEmisorMailId;
		}

		public long executeUdp( long aP0_EmpresaId )
		{
			execute(aP0_EmpresaId, out aP1_ArchivoRUTEmisorMailId);
			return AV10ArchivoRUTEmisorMailId ;
		}

		/// <summary>
		/// Works on a fresh instance that gets its own context, set up from the caller's by
		/// SetSubmitInitialConfig, and queues executePrivate on a thread-pool worker without
		/// waiting for it.
		/// </summary>
		public void executeSubmit( long aP0_EmpresaId ,
								   out long aP1_ArchivoRUTEmisorMailId )
		{
			getarchivorutemisorid objgetarchivorutemisorid;
			objgetarchivorutemisorid = new getarchivorutemisorid();
			objgetarchivorutemisorid.AV8EmpresaId = aP0_EmpresaId;
			objgetarchivorutemisorid.AV10ArchivoRUTEmisorMailId = 0 ;
			objgetarchivorutemisorid.context.SetSubmitInitialConfig(context);
			objgetarchivorutemisorid.initialize();
			System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( executePrivateCatch ), objgetarchivorutemisorid);
			aP1_ArchivoRUTEmisorMailId=this.AV10ArchivoRUTEmisorMailId;
		}

		/// <summary>
		/// The exception is written to the event log under "Design" and then thrown again on the
		/// worker thread.
		/// </summary>
		private void executePrivateCatch(object stateInfo)
		{
			{
				try
				{
					((getarchivorutemisorid)stateInfo).executePrivate();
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
			// The flag stays 0 unless the cursor yields a row, which tells the code after the loop
			// whether the company has any file rows.
			AV13GXLvl1 = 0;
			/* Using cursor P00262 */
			pr_default.execute(0, new Object[] {AV8EmpresaId});
			// The loop ends when the cursor reports status 101. The query returns at most one row,
			// and the break leaves after the first row anyway.
			while ( (pr_default.getStatus(0) != 101) )
			{
				A1EmpresaId = P00262_A1EmpresaId[0];
				A268ArchivoRUTEmisorMailId = P00262_A268ArchivoRUTEmisorMailId[0];
				AV13GXLvl1 = 1;
				// Example: if the highest id stored for the company is 7, the result is 8.
				AV10ArchivoRUTEmisorMailId = A268ArchivoRUTEmisorMailId+1;
				/* Exit For each command. Update data (if necessary), close cursors & exit. */
				if (true) break;
			}
			pr_default.close(0);
			// No row for the company, so numbering starts at 1.
			if ( AV13GXLvl1 == 0 )
			{
				AV10ArchivoRUTEmisorMailId = 1;
			}
			cleanup();
		}

		public void cleanup( )
		{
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
			// Each array has one element and receives one column of the current row; the provider
			// binds them by position, so the order must match getResults.
			P00262_A1EmpresaId = new long[1] ;
			P00262_A268ArchivoRUTEmisorMailId = new long[1] ;
			pr_default = new GeneXus.Data.NTier.DataStoreProvider(context, new getarchivorutemisorid__default(),
				new Object[][] {
					new Object[] {
					P00262_A1EmpresaId, P00262_A268ArchivoRUTEmisorMailId
					}
				}
			);
			context.Gx_err = 0;
		}

		private short AV13GXLvl1 ;
		private long AV8EmpresaId ;
		private long AV10ArchivoRUTEmisorMailId ;
		private long aP1_ArchivoRUTEmisorMailId ;
		private long A1EmpresaId ;
		private long A268ArchivoRUTEmisorMailId ;
		private IDataStoreProvider pr_default ;
		private long[] P00262_A1EmpresaId ;
		private long[] P00262_A268ArchivoRUTEmisorMailId ;
		private IGxDataStore dsDefault ;
	}

	public class getarchivorutemisorid__default : GeneXus.Data.NTier.DataStoreHelperBase, GeneXus.Data.NTier.IDataStoreHelper
	{
		/// <summary>
		/// Static, so the cursor definitions are built once and shared by every instance.
		/// </summary>
		private static GeneXus.Data.NTier.ADO.CursorDef[] def;
		public GeneXus.Data.NTier.ICursor[] getCursors()
		{
			cursorDefinitions();
			GeneXus.Data.NTier.ADO.Cursor[] cursors = new GeneXus.Data.NTier.ADO.Cursor[1];
			cursors[0] = new GeneXus.Data.NTier.ADO.ForEachCursor(def[0]);
			return cursors;
		}

		private void cursorDefinitions()
		{
			if (def == null)
			{
				Object[] prmP00262;
				 prmP00262 = new Object[] {
				new Object[] {"@AV8EmpresaId",SqlDbType.Decimal,18,0}
				};
				// TOP 1 with a descending sort on ArchivoRUTEmisorMailId returns only the
				// company's highest id.
				def= new GeneXus.Data.NTier.ADO.CursorDef[] {
				new GeneXus.Data.NTier.ADO.CursorDef("P00262", "SELECT TOP 1 [EmpresaId], [ArchivoRUTEmisorMailId] FROM [ArchivoRUTEmisorMail] WITH (NOLOCK) WHERE [EmpresaId] = @AV8EmpresaId ORDER BY [EmpresaId], [ArchivoRUTEmisorMailId] DESC ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP00262, 1,0,false,true )
				};
			}
		}

		public void getResults( int cursor ,
                                IFieldGetter rslt ,
                                Object[] buf )
		{
			switch ( cursor )
			{
				// Column 1 (EmpresaId) goes to buf[0] and column 2 (ArchivoRUTEmisorMailId) goes
				// to buf[1], in the order initialize registered them.
				case 0 :
					((long[]) buf[0])[0] = rslt.getLong(1);
					((long[]) buf[1])[0] = rslt.getLong(2);
					return;
			}
		}

		public void setParameters( int cursor ,
			                        IFieldSetter stmt ,
			                        Object[] parms )
		{
			switch ( cursor )
			{
				case 0 :
					stmt.SetParameter(1, (long)parms[0]);
					return;
			}
		}

	}

}
