/*
 * Defines the database access for one query, P002P2, which fetches a company's highest
 * ArchivoRUTEmisorMailId. getCursors exposes it as a ForEachCursor at index 0. setParameters binds
 * the company id as parameter 1, and getResults writes EmpresaId and the id into the first two
 * buffers.
 */
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using System;
using System.Data;

namespace GeneXus.Programs
{
	public class prcgetnextarchivorutemisormailid__default : GeneXus.Data.NTier.DataStoreHelperBase, GeneXus.Data.NTier.IDataStoreHelper
	{
		/// <summary>
		/// Static, so the definition is built once on first use and shared by all instances.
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
				Object[] prmP002P2;
				 prmP002P2 = new Object[] {
				new Object[] {"@AV8EmpresaID",SqlDbType.Decimal,18,0}
				};
				// TOP 1 with a descending sort on ArchivoRUTEmisorMailId yields at most one row,
				// the highest id for the company. NOLOCK reads without taking shared locks.
				def= new GeneXus.Data.NTier.ADO.CursorDef[] {
				new GeneXus.Data.NTier.ADO.CursorDef("P002P2", "SELECT TOP 1 [EmpresaId], [ArchivoRUTEmisorMailId] FROM [ArchivoRUTEmisorMail] WITH (NOLOCK) WHERE [EmpresaId] = @AV8EmpresaID ORDER BY [EmpresaId], [ArchivoRUTEmisorMailId] DESC ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP002P2, 1,0,false,true )
				};
			}
		}

		public void getResults( int cursor ,
                                IFieldGetter rslt ,
                                Object[] buf )
		{
			switch ( cursor )
			{
				// Columns 1 and 2 map to buf[0] and buf[1], so the caller's buffers must be passed
				// in that order.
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
