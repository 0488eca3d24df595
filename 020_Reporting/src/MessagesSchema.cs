/*
 * Describes the messages report view table by giving its table name and building, in a fixed
 * order, the column generators that the base schema class asks for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{
  public class MessagesSchema : TableSchemaBase
  {
    /// <summary>
    /// Column names for the message fields; editing one of the values passed to a string generator
    /// below changes that column's name.
    /// </summary>
    public const string MessageIdColumn = "MessageId";
    public const string TimestampUtcColumn = "TimestampUtc";
    public const string TimestampServerColumn = "TimestampServer";
    public const string PriorityColumn = "Priority";
    public const string SourceColumn = "Source";
    public const string TypeColumn = "Type";
    public const string ReportIdColumn = "ReportId";
    public const string CategoryColumn = "Category";
    public const string ComputerColumn = "Computer";
    public const string DescriptionColumn = "Description";
    public const string ExceptionIdColumn = "ExceptionId";
    public const string ExceptionColumn = "Exception";


    public override string TableName
    {
      get { return "ReportView_Messages"; }
    }
       
    
    /// <summary>
    /// Builds a new list on every call, and column order follows the Add calls rather than the
    /// constants, so ReportId comes second and Priority comes after Source.
    /// </summary>
    protected override ColumnGenerator[] GetColumnList()
    {
      List<ColumnGenerator> columns = new List<ColumnGenerator>();

      columns.Add(new StringColumnGenerator(MessageIdColumn));
      columns.Add(new StringColumnGenerator(ReportIdColumn));
      // The two timestamp columns use their own generator types and take no name here, unlike the
      // ten string columns.
      columns.Add(new TimestampUtcColumnGenerator());
      columns.Add(new TimestampServerColumnGenerator());
      columns.Add(new StringColumnGenerator(SourceColumn));
      columns.Add(new StringColumnGenerator(PriorityColumn)); 
      columns.Add(new StringColumnGenerator(TypeColumn));
      columns.Add(new StringColumnGenerator(CategoryColumn));
      columns.Add(new StringColumnGenerator(DescriptionColumn));
      columns.Add(new StringColumnGenerator(ComputerColumn)); 
      columns.Add(new StringColumnGenerator(ExceptionIdColumn)); 
      columns.Add(new StringColumnGenerator(ExceptionColumn));

      return columns.ToArray();
    }
  }
}
