/*
 * Builds SQL Server command text and SqlParameters for select, insert, update and delete from the
 * table and field mappings held in a GenericDataPropertiesHolder. A select is assembled in a fixed
 * order: select list and from clause, then an optional where clause built recursively from nested
 * FilterSentence groups, then an optional order by, each appended to CommandText. Insert, update
 * and delete walk the GenericData properties, match each one to a mapped field by property name,
 * and write a named parameter for its value with SourceColumn set to that property name. Every
 * value reaches the database as a parameter; only mapping metadata and operator keywords are
 * written into the text.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using DataHolder.Exceptions;
using DataHolder.Interfaces;
using DataHolder.DataPersistence.DBAProvider;
using DataHolder.Containers;
using DataHolder.DataPersistence.DBAProvider.Properties;

namespace DataHolder.DataPersistence.DBAProvider.MSQL
{

	public class MSqlCommandProvider: CommandProvider
	{
		/// <summary>
		/// These tables are indexed by enum value minus one, so enum value 1 selects the first
		/// entry; the lookup methods below rely on that layout.
		/// </summary>
		private string[] LockTypesString= {String.Empty , " (nolock) ", " (xlock,rowlock) "};
		private string[] FilterOperatorString={String.Empty, " in ", " like ", " like ", " = ", " >= ", " > ", " <= " , " < ", " is null ", " is not null "};
		private string[] FilterSentenceOperatorString = {" and " , " or "};
		private string[] JoinTypeString = {" join ", " left join ", " right join "};


		#region Definitions


		#endregion


		#region Private Methods
		public string GetLockString(CommandLockType locktype)
		{
			return LockTypesString[(int)locktype-1];}

		public string GetFilterOperatorString(FilterOperator op)
		{
			return FilterOperatorString[(int)op-1];}

		public string GetFilterSentenceOperatorString(FilterSentenceOperator op)
		{
			return FilterSentenceOperatorString[(int)op-1];}

		public string GetJoinTypeString(TableJoinType jointype)
		{
			return JoinTypeString[(int)jointype-1];}

		/// <summary>
		/// Writes the table name, a space, the alias when there is one, and the lock hint for
		/// lockType.
		/// </summary>
		public void AddTable(ref StringBuilder sb, DBTable table, CommandLockType lockType )
		{
			sb.Append( table.TableName );
			sb.Append( " " );
			if (table.Alias!= null && table.Alias.Length>0) 
				sb.Append( table.Alias );
			sb.Append(GetLockString(lockType));
		}

		/// <summary>
		/// Writes the qualifier for a column reference: the alias when set, otherwise the table
		/// name, then a dot.
		/// </summary>
		private void AddFieldSelectPrefix(ref StringBuilder sb, DBTable table  )
		{
			if (table.Alias!= null && table.Alias.Length>0) 
				sb.Append( table.Alias );
			else
				sb.Append( table.TableName );

			sb.Append( "." );
		}

		/// <summary>
		/// Writes the bare field name and adds " as Alias" only when an alias is set; the caller
		/// has already written the table prefix.
		/// </summary>
		private void AddSelectTableField(ref StringBuilder sb, TablePersistenceField lfield  )
		{
			sb.Append( lfield.FiledName );
			if (lfield.Alias!= null && lfield.Alias.Length>0) 
			{
				sb.Append( " as " );
				sb.Append( lfield.Alias );
			}
		}

		/// <summary>
		/// Branches on the exact runtime type, so a field of any other type, subclasses included,
		/// appends nothing. Simple fields write their SelectText as it stands, while table and
		/// identity fields get a prefix from the table at their TableIndex.
		/// </summary>
		public override void AddSelectField(ref StringBuilder sb, DBTable[] Tables, APersistenceField field)
		{
			System.Type lthistype = field.GetType();
			if (lthistype == typeof(SimplePersistenceField)) 
			{
				SimplePersistenceField lfield= (SimplePersistenceField)field;
				sb.Append(lfield.SelectText);
				if (lfield.Alias!= null && lfield.Alias.Length>0) 
				{
					sb.Append(" as ");
					sb.Append(lfield.Alias);
				}
			}
			else if (lthistype==typeof(TablePersistenceField))
			{
				TablePersistenceField lfield= (TablePersistenceField)field;
				AddFieldSelectPrefix(ref sb, Tables[lfield.TableIndex]);
				AddSelectTableField(ref sb, lfield);
			}
			else if (lthistype==typeof(IdentityPersistenceField))
			{
				IdentityPersistenceField lfield= (IdentityPersistenceField)field;
				AddFieldSelectPrefix(ref sb, Tables[lfield.TableIndex]);
				AddSelectTableField(ref sb, lfield);
			}
		}
		/// <summary>
		/// Same branching as AddSelectField but with no " as" alias, so the output can sit inside
		/// where, order by and join conditions.
		/// </summary>
		public override void AddParameterField( ref StringBuilder sb, DBTable[] Tables,  APersistenceField field)
		{
			System.Type lthistype = field.GetType();
			if (lthistype == typeof(SimplePersistenceField)) 
			{
				SimplePersistenceField lfield= (SimplePersistenceField)field;
				sb.Append(lfield.SelectText);
			}
			else if (lthistype==typeof(TablePersistenceField))
			{
				TablePersistenceField lfield= (TablePersistenceField)field;
				AddFieldSelectPrefix(ref sb, Tables[lfield.TableIndex]);
				sb.Append(lfield.FiledName);
			}
			else if (lthistype==typeof(IdentityPersistenceField))
			{
				IdentityPersistenceField lfield= (IdentityPersistenceField)field;
				AddFieldSelectPrefix(ref sb, Tables[lfield.TableIndex]);
				sb.Append(lfield.FiledName);
			}
		}
		/// <summary>
		/// Writes only the bare column name, because insert and update name their target table once
		/// in the from text. A Normal identity column or a simple field throws here, so callers
		/// have to divert those before calling.
		/// </summary>
		public override void AddSaveField(ref StringBuilder sb, DBTable[] Tables, APersistenceField field)
		{
			System.Type lthistype = field.GetType();
			if (lthistype == typeof(SimplePersistenceField)) 
			{
				throw new Exception("Save  not yet implemented for " + lthistype.ToString());
			}
			else if (lthistype==typeof(TablePersistenceField))
			{
				TablePersistenceField lfield= (TablePersistenceField)field;
				sb.Append(lfield.FiledName);
			}
			else if (lthistype==typeof(IdentityPersistenceField))
			{
				IdentityPersistenceField lfield= (IdentityPersistenceField)field;
				if (lfield.TypeofIdentity==IdentityType.Custom)
				{
					sb.Append(lfield.FiledName);
				}
				else
					throw new Exception("Insert or Update can't be done on a Identity column" + lthistype.ToString());
			}
		}

		/// <summary>
		/// Tables without joins are written as they stand. A joined table becomes "join-type table
		/// on master.col = detail.col", with pairs linked by " and ". The master table is found by
		/// MasterTableIndex in the same DataTables array, so it is expected to come earlier.
		/// Example: mappings Id→CustId and Site→SiteId give "c.Id = o.CustId and c.Site =
		/// o.SiteId".
		/// </summary>
		public override string GetFromClause(PersistenceProperty persprop, CommandLockType lockType)
		{
			StringBuilder fromClause= new StringBuilder(persprop.DBDataSource.DataTables.Length*15);
			for (int i = 0; i < persprop.DBDataSource.DataTables.Length; i++)
			{
				if(persprop.DBDataSource.DataTables[i].TableJoins == null)
				{
					AddTable(ref fromClause, persprop.DBDataSource.DataTables[i], lockType);
				}
				else
				{
					// Only the first TableJoins entry is used, so a table with two or more joins
					// throws.
					if( persprop.DBDataSource.DataTables[i].TableJoins.Length > 1 )
						throw new Exception(persprop.DBDataSource.DataTables[i] + " has too many links. This feature is not yet implemented");
					fromClause.Append(GetJoinTypeString(persprop.DBDataSource.DataTables[i].TableJoins[0].JoinType));
					AddTable(ref fromClause, persprop.DBDataSource.DataTables[i], lockType);
					fromClause.Append(" on ");
					for (int t=0; t < persprop.DBDataSource.DataTables[i].TableJoins[0].RelationMapping.Length; t++)
					{
						if( t > 0 )
							fromClause.Append(GetFilterSentenceOperatorString(FilterSentenceOperator.And));

						AddFieldSelectPrefix(ref fromClause, persprop.DBDataSource.DataTables[persprop.DBDataSource.DataTables[i].TableJoins[0].MasterTableIndex]);
						fromClause.Append(persprop.DBDataSource.DataTables[i].TableJoins[0].RelationMapping[t].MasterProperty);
						fromClause.Append(GetFilterOperatorString(FilterOperator.Equal));
						AddFieldSelectPrefix(ref fromClause, persprop.DBDataSource.DataTables[i]);
						fromClause.Append(persprop.DBDataSource.DataTables[i].TableJoins[0].RelationMapping[t].DetailProperty);
					}
				}
			}
			return fromClause.ToString();
		}
		/// <summary>
		/// A null SelOptions yields a plain select. With Top=10 and UsePercentForTop the text
		/// starts " select  top 10  percent ". The from clause comes from SelectProperty, so the
		/// filter and order methods must look fields up in that same property.
		/// </summary>
		private StringBuilder GetSelectCommandText(GenericDataPropertiesHolder DBAHolder, CommandLockType l_LockType, SelectPhraseOptions SelOptions)
		{
			StringBuilder l_command = new StringBuilder(DBAHolder.SelectProperty.PersistenceFieldCollection.Count*10);
			l_command.Append(" select ");
			if (SelOptions != null)
			{
				if (SelOptions.UseDistinct)
					l_command.Append(" distinct ");
				if (SelOptions.Top > 0)
				{
					l_command.Append(" top ");
					l_command.Append(SelOptions.Top);
					l_command.Append(" ");
					if (SelOptions.UsePercentForTop)
						l_command.Append(" percent ");
				}
			}

			// Columns are written in collection order with ", " between them.
			for (int i=0; i<DBAHolder.SelectProperty.PersistenceFieldCollection.Count;i++)
			{
				if (i > 0)
					l_command.Append( ", " );
				AddSelectField( ref l_command, DBAHolder.SelectProperty.DBDataSource.DataTables , DBAHolder.SelectProperty.PersistenceFieldCollection[i]);
			}
			
			l_command.Append(" from " + GetFromClause(DBAHolder.SelectProperty, l_LockType));
			return l_command;
		}

		#region AddCommandParameter
		private void AddFilterClause(ref IDbCommand cmd, ref StringBuilder sb, GenericDataPropertiesHolder DBAHolder, APersistenceField pcm, ColumnFilterInfo filter, string ParamPrefix, int i)
		{
				if (filter.Operator == FilterOperator.Custom)
				{
					// Custom writes CustomOperator as raw text between the column and its
					// parameter.
					AddParameterField(ref sb, DBAHolder.SelectProperty.DBDataSource.DataTables, pcm);
					sb.Append(filter.CustomOperator);
					IDbDataParameter l_Param=AddCommandParameter(cmd, ParamPrefix + filter.ColumnName + i, filter.ColumnValue);
					sb.Append(l_Param.ParameterName);				
				}
				else if (filter.Operator == FilterOperator.In)
				{
					AddParameterField(ref sb, DBAHolder.SelectProperty.DBDataSource.DataTables, pcm);
					sb.Append(GetFilterOperatorString(FilterOperator.In));
					sb.Append( " (");
					// In needs a non-empty IList and throws otherwise. Each element gets its own
					// parameter: with values {3,7} on Id at position 0 the text is " in
					// (@Id0_0,@Id0_1)".
					IList l_v = filter.ColumnValue as IList;
					if( l_v == null )
						throw new DataHolderPropertyException( "Column value for filterparam " + filter.ColumnName + " must be a list of values!" );
					if( l_v.Count == 0 )
						throw new DataHolderPropertyException( "Column value for filterparam " + filter.ColumnName + " list of values is empty!" );

					string l_prefix = filter.ColumnName + i;

					IDbDataParameter l_Param= AddCommandParameter(cmd, ParamPrefix + l_prefix + "_0", l_v[0]);
					sb.Append(l_Param.ParameterName);
					for( int j = 1; j < l_v.Count; j++ )
					{
						sb.Append(",");
						l_Param=AddCommandParameter(cmd, ParamPrefix + l_prefix + "_" + j, l_v[j]);
						sb.Append(l_Param.ParameterName);
					}
					sb.Append(")");
				}
				else if (filter.Operator == FilterOperator.CaseInsensitiveLike)
				{
					// Wraps both the column and the parameter in upper() so the like comparison
					// ignores case.
					sb.Append("upper(" );
					AddParameterField(ref sb, DBAHolder.SelectProperty.DBDataSource.DataTables, pcm);
					sb.Append( ")" );
					sb.Append(" like " );
					IDbDataParameter l_Param=AddCommandParameter(cmd, ParamPrefix + filter.ColumnName + i, filter.ColumnValue);
					sb.Append("upper(");
					sb.Append(l_Param.ParameterName);
					sb.Append(")");
				}
				else if (filter.Operator == FilterOperator.IsNull)
				{
					// IsNull and IsNotNull take no value, so no parameter is added.
					AddParameterField(ref sb, DBAHolder.SelectProperty.DBDataSource.DataTables, pcm);
					sb.Append(GetFilterOperatorString(filter.Operator));
				}
				else if (filter.Operator == FilterOperator.IsNotNull)
				{
					AddParameterField(ref sb, DBAHolder.SelectProperty.DBDataSource.DataTables, pcm);
					sb.Append(GetFilterOperatorString(filter.Operator));
				}
				else
				{
					// Any other operator uses its table text followed by one parameter.
					AddParameterField(ref sb, DBAHolder.SelectProperty.DBDataSource.DataTables, pcm);
					sb.Append(GetFilterOperatorString(filter.Operator));
					IDbDataParameter l_Param=AddCommandParameter(cmd, ParamPrefix + filter.ColumnName + i, filter.ColumnValue);
					sb.Append(l_Param.ParameterName);
				}
		}

		/// <summary>
		/// Writes plain filters first, then each nested sentence in parentheses, and joins them all
		/// with this sentence's own operator. The recursion extends ParamPrefix with "_s_" plus the
		/// index so parameter names stay distinct at every depth.
		/// </summary>
		private void AttachWhereClause(ref IDbCommand cmd, ref StringBuilder sb, GenericDataPropertiesHolder DBAHolder, FilterSentence sentence, string ParamPrefix)
		{
			for (int i=0; i<sentence.Filters.Count; i++)
			{
				// Filter ColumnName is matched against mapped property names, and an unmapped name
				// throws.
				APersistenceField pcm = DBAHolder.SelectProperty.PersistenceFieldCollection.GetByPropertyName(sentence.Filters[i].ColumnName);
				if (pcm == null)
					throw new Exception("DataHolder Filter CreateError: no collumnmapping found for" + sentence.Filters[i].ColumnName);

				if( i > 0 )
					sb.Append(GetFilterSentenceOperatorString(sentence.SentenceOperator));

				AddFilterClause(ref cmd, ref sb, DBAHolder, pcm, sentence.Filters[i], ParamPrefix, i);
			}

			for (int i=0; i<sentence.Sentences.Count; i++)
			{
				// The operator goes before a nested group when anything was written ahead of it,
				// whether filters or earlier groups.
				if( i > 0 || sentence.Filters.Count > 0 )
					sb.Append(GetFilterSentenceOperatorString(sentence.SentenceOperator));
				sb.Append(" ( ");
				AttachWhereClause(ref cmd, ref sb, DBAHolder, sentence.Sentences[i], ParamPrefix + "_s_" + i);
				sb.Append(" ) ");
			}
		}

		/// <summary>
		/// A null or empty sentence leaves the command unchanged. Otherwise " where ..." is
		/// appended to the existing CommandText, so the select text must already be set and the
		/// order by must come later.
		/// </summary>
		public void AttachWhereClause(ref IDbCommand cmd, GenericDataPropertiesHolder DBAHolder, FilterSentence sentence)
		{
			if (sentence == null || (sentence.Filters.Count == 0 && sentence.Sentences.Count == 0))
				return;

			StringBuilder sb = new StringBuilder(sentence.Filters.Count*30 + sentence.Sentences.Count * 200);
			sb.Append( " where " );

			AttachWhereClause(ref cmd, ref sb, DBAHolder, sentence, string.Empty);

			cmd.CommandText += sb.ToString();
		}
		#endregion
		/// <summary>
		/// Appends " order by " before the first entry and " , " between later ones. Ascending
		/// writes asc and any other direction writes desc. Property names that are not mapped
		/// throw.
		/// </summary>
		public void AttachOrderClause(ref IDbCommand cmd, GenericDataPropertiesHolder DBAHolder, OrderByInfoCollection ordInfo)
		{
			if (ordInfo == null || ordInfo.Count == 0)
				return;

			StringBuilder sb = new StringBuilder(ordInfo.Count*10);
			for (int i=0; i<ordInfo.Count;i++)
			{
				APersistenceField pcm = 
						DBAHolder.SelectProperty.PersistenceFieldCollection.GetByPropertyName(ordInfo[i].PropertyName);

				if (pcm == null)
					throw new Exception("DataHolder Filter CreateError: no collumnmapping found for" + ordInfo[i].PropertyName);

				if( i == 0 )
					sb.Append( " order by " );
				else
					sb.Append( " , " );

				AddParameterField(ref sb, DBAHolder.SelectProperty.DBDataSource.DataTables, pcm);
				sb.Append(" ");
				if (ordInfo[i].SortDirection == ListSortDirection.Ascending)
					sb.Append(" asc ");
				else
					sb.Append(" desc ");

				sb.Append(" ");
			}
			cmd.CommandText += sb.ToString();
		}
		#endregion

		#region Public Methods
		public override IDbCommand GetEmptyCommand()
		{
			return new SqlCommand();
		}

		/// <summary>
		/// Adds "@" to the name and attaches the parameter to cmd. Callers write the returned
		/// ParameterName, which already includes "@", straight into the SQL text.
		/// </summary>
		public override IDbDataParameter AddCommandParameter(IDbCommand cmd, string ParamName, object ParamValue)
		{
			SqlParameter p= new SqlParameter("@"+ParamName, ParamValue);
			cmd.Parameters.Add( p );
			return p;
		}


		/// <summary>
		/// Looks up by the same "@"-prefixed name that AddCommandParameter creates.
		/// </summary>
		public override IDbDataParameter GetCommandParameter(IDbCommand cmd, string ParamName)
		{
			return cmd.Parameters["@"+ParamName] as IDbDataParameter;
		}



		/// <summary>
		/// The call order matters: the select text first, then the where clause and then the order
		/// by, each appended to CommandText.
		/// </summary>
		public override IDbCommand GetSelectCommand(GenericDataPropertiesHolder DBAHolder, FilterSentence sentence, OrderByInfoCollection ordInfo, CommandLockType l_LockType, SelectPhraseOptions SelOptions)
		{
			IDbCommand cmd=GetEmptyCommand();

			cmd.CommandText = GetSelectCommandText(DBAHolder, l_LockType, SelOptions ).ToString();

			AttachWhereClause(ref cmd, DBAHolder, sentence);

			AttachOrderClause(ref cmd, DBAHolder, ordInfo);

			cmd.UpdatedRowSource=DBAHolder.SelectProperty.UpdatedRowSource;
			return cmd;
		}

		public override IDbCommand GetInsertCommand(GenericData ge ,  GenericDataPropertiesHolder DBAHolder)
		{
			IDbCommand cmd=GetEmptyCommand();

			StringBuilder sbinsert=new StringBuilder(DBAHolder.InsertProperty.PersistenceFieldCollection.Count*10);
			StringBuilder sbParams=new StringBuilder(DBAHolder.InsertProperty.PersistenceFieldCollection.Count*10);
			sbinsert.Append(" insert into ");
			sbinsert.Append(GetFromClause(DBAHolder.InsertProperty, CommandLockType.Normal ));
			sbinsert.Append(" ( ");
			sbParams.Append(" values ( ");

			// Turns true once the first column is written, so every later column and value is
			// preceded by ", ".
			bool l_IsFirstColumn=false;

			IdentityPersistenceField identityfield=null;

			for (int i = 0; i < ge.Properties.Count; i++)
			{
				APersistenceField lfield =
					DBAHolder.InsertProperty.PersistenceFieldCollection.GetByPropertyName(ge.Properties[i].PropertyName);

				if(lfield!=null)
				{
					// A Normal identity field is kept out of the column list, since the database
					// assigns it, and it is remembered for the read-back select.
					if(lfield is IdentityPersistenceField && ((IdentityPersistenceField)lfield).TypeofIdentity == IdentityType.Normal)	
					{
						identityfield=(IdentityPersistenceField)lfield;
					}
					else
					{

						if (l_IsFirstColumn)
						{
							sbinsert.Append(", ");
							sbParams.Append(", ");
						}
						else
							l_IsFirstColumn=true;

						AddSaveField(ref sbinsert, DBAHolder.InsertProperty.DBDataSource.DataTables, lfield);
					
						// The parameter is named after the property and holds its current value;
						// SourceColumn ties it to the same-named column.
						IDbDataParameter param=AddCommandParameter(cmd ,ge.Properties[i].PropertyName ,ge[i]);
						sbParams.Append(param.ParameterName);
						param.SourceColumn =ge.Properties[i].PropertyName; 
					}
				}			
			}

			sbinsert.Append(" ) ");
			sbParams.Append(" ) ");


			sbinsert.Append(sbParams);

			// The values text has already been copied into sbinsert, so clearing the builder does
			// not change the statement.
			sbParams.Remove(0,sbParams.Length);

			// ahora selecciona los valores generados por el motor de DB
			// si alguna de las columnas indicadas no tienen valor en la tabla, se completan  en loceal con los valores
			// en el dataset
			if (identityfield!=null)
			{
				// The follow-up select runs in the same batch as the insert, so SCOPE_IDENTITY()
				// refers to the row just inserted, and its columns can be read back under
				// UpdatedRowSource.
				sbinsert.Append(" ; ");
				StringBuilder sb=GetSelectCommandText(DBAHolder ,CommandLockType.Normal ,null);
				sb.Append(" where SCOPE_IDENTITY() = ");
				AddParameterField( ref sb  , DBAHolder.SelectProperty.DBDataSource.DataTables , identityfield);

				sbinsert.Append(sb);
			}

			cmd.CommandText=sbinsert.ToString();

			cmd.UpdatedRowSource=DBAHolder.InsertProperty.UpdatedRowSource;

			return cmd;
		}
		public override IDbCommand GetUpdateCommand(GenericData ge,  GenericDataPropertiesHolder DBAHolder)
		{	
			IDbCommand cmd=GetEmptyCommand();

			StringBuilder sbupdate=new StringBuilder(DBAHolder.UpdateProperty.PersistenceFieldCollection.Count*10);
			sbupdate.Append(" update ");
			sbupdate.Append(GetFromClause(DBAHolder.UpdateProperty, CommandLockType.Normal));
			sbupdate.Append(" set ");

			bool l_IsFirstColumn=false;

			for (int i=0;i< ge.Properties.Count ; i++)
			{
				if(ge.Properties[i] is IDBGenericProperty)
				{
					APersistenceField lfield =
						DBAHolder.UpdateProperty.PersistenceFieldCollection.GetByPropertyName(ge.Properties[i].PropertyName);

					// Identity columns are skipped before AddSaveField is called, which would
					// throw for a Normal identity.
					if( lfield is IdentityPersistenceField )
						continue;

					if(lfield!=null)
					{
						if (l_IsFirstColumn)
							sbupdate.Append(", ");
						else
							l_IsFirstColumn=true;

						AddSaveField(ref sbupdate, DBAHolder.UpdateProperty.DBDataSource.DataTables, lfield);
					
						IDbDataParameter param=AddCommandParameter(cmd ,ge.Properties[i].PropertyName ,ge[i]);
						sbupdate.Append(GetFilterOperatorString(FilterOperator.Equal));
						sbupdate.Append(param.ParameterName);
						param.SourceColumn=ge.Properties[i].PropertyName;
					}
				}
			}

			// The flag is reused: it now marks whether " where " has already been written.
			l_IsFirstColumn=false;

			// Es necesario enviar  para actualizar  parámetros originales, para asegurar  que se actualice la fila
			// si una columna fue actualizada por otro procedimiento, entonces no se actualiza
			// Control de concurrencia optimista
			for (int i=0;i< ge.Properties.Count ; i++)
			{
				if(ge.Properties[i] is IDBGenericProperty)
				{
					// Properties whose original value is DBNull add no concurrency condition.
					if (ge[i , GenericDataVersion.Original] ==DBNull.Value)
						continue;

					APersistenceField lfield =
						DBAHolder.UpdateProperty.PersistenceFieldCollection.GetByPropertyName(ge.Properties[i].PropertyName);

					if( lfield != null && lfield.SaveConcurrencyCheck )
					{
						// The where keyword is written with the first condition only.
						if (l_IsFirstColumn)
							sbupdate.Append(GetFilterSentenceOperatorString(FilterSentenceOperator.And));
						else
						{
							sbupdate.Append(" where ");
							l_IsFirstColumn=true;
						}

						sbupdate.Append(" ( ");
						AddParameterField(ref sbupdate, DBAHolder.UpdateProperty.DBDataSource.DataTables, lfield);
						// The "Original_" prefix keeps this parameter apart from the set parameter
						// of the same property. For example, "@Price" holds the new value and
						// "@Original_Price" the old one, read from DataRowVersion.Original.
						IDbDataParameter param=AddCommandParameter(cmd ,"Original_" + ge.Properties[i].PropertyName ,ge[i ,GenericDataVersion.Original]);
						sbupdate.Append(GetFilterOperatorString(FilterOperator.Equal));
						sbupdate.Append(param.ParameterName);
						param.SourceColumn=ge.Properties[i].PropertyName; 
						param.SourceVersion=DataRowVersion.Original;
						// SQL "=" never matches nulls, so a non-mandatory column also accepts a
						// row where both the column and the original value are null: "( col =
						// @Original_X or (col is null and @Original_X is null ) )".
						if (!((IDBGenericProperty)(ge.Properties[i])).Mandatory)
						{
							sbupdate.Append(GetFilterSentenceOperatorString(FilterSentenceOperator.Or));
							//(col is null and @original is null)
							sbupdate.Append("(");
							AddParameterField(ref sbupdate, DBAHolder.UpdateProperty.DBDataSource.DataTables, lfield);
							sbupdate.Append(" is null ");
							sbupdate.Append(GetFilterSentenceOperatorString(FilterSentenceOperator.And));
							sbupdate.Append(param.ParameterName);
							sbupdate.Append(" is null ) " );
						}
						sbupdate.Append(" ) ");
					}
				}
			}
			cmd.CommandText=sbupdate.ToString();
			cmd.UpdatedRowSource=DBAHolder.UpdateProperty.UpdatedRowSource;

			return cmd;
		}

		public override IDbCommand GetDeleteCommand(GenericData ge,  GenericDataPropertiesHolder DBAHolder)
		{
			IDbCommand cmd=GetEmptyCommand();

			StringBuilder sbdelete=new StringBuilder(DBAHolder.DeleteProperty.PersistenceFieldCollection.Count*10);
			sbdelete.Append(" delete ");
			sbdelete.Append(GetFromClause(DBAHolder.DeleteProperty, CommandLockType.Normal));
			sbdelete.Append(" where ");

			bool l_IsFirstColumn=false;

			// Properties whose current value is DBNull are left out of the where clause.
			for (int i=0;i< ge.Properties.Count ; i++)
			{
				//Only add not null properties as a delete restriction
				if(ge[i] == DBNull.Value)
					continue;	
				
				APersistenceField lfield =
					DBAHolder.DeleteProperty.PersistenceFieldCollection.GetByPropertyName(ge.Properties[i].PropertyName);

				if(lfield!=null)
				{
					if (l_IsFirstColumn)
						sbdelete.Append(GetFilterSentenceOperatorString(FilterSentenceOperator.And));
					else
						l_IsFirstColumn=true;
					
					AddParameterField(ref sbdelete, DBAHolder.DeleteProperty.DBDataSource.DataTables, lfield);
					IDbDataParameter param=AddCommandParameter(cmd ,ge.Properties[i].PropertyName ,ge[i]);
					param.SourceColumn=ge.Properties[i].PropertyName; 
					sbdelete.Append(GetFilterOperatorString(FilterOperator.Equal));
					sbdelete.Append(param.ParameterName);
				}			
			}

			cmd.CommandText=sbdelete.ToString();

			cmd.UpdatedRowSource=DBAHolder.DeleteProperty.UpdatedRowSource;

			return cmd;
		}

		/// <summary>
		/// Only constructs the SqlConnection; the constructor does not open it.
		/// </summary>
		public override IDbConnection GetConnection(string ConnectionString)
		{
			return new SqlConnection(ConnectionString);
		}
		#endregion	
	}
}
