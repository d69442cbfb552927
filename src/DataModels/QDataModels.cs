/*
 * Maps four tables to plain classes through LinqToDB attributes, so each property reads and writes
 * the column named in its Column attribute. It also adds Find extension methods that look up a
 * single row by its id. Callers take an ITable<T> from a LinqToDB connection and call Find on it,
 * and the lookup runs as a database query, not in memory.
 */
using System;
using System.Linq;
using LinqToDB;
using LinqToDB.Mapping;

namespace DataModels
{
	// <summary>
	// Таблица `q_note`
	// </summary>
	[Table("q_note")]
	public class QNote
	{
		/// <summary>
		/// Primary key column; the QNote overload of Find filters on this value.
		/// </summary>
		[Column("id"), PrimaryKey, NotNull]
		public long Id { get; set; }

		[Column("folder_id"), NotNull]
		public long FolderId { get; set; }

		[Column("title"), Nullable]
		public string Title { get; set; }

		/// <summary>
		/// NotNull DateTime columns here and in the other classes have no initializer, so an unset
		/// property carries DateTime.MinValue into an insert.
		/// </summary>
		[Column("create_at"), NotNull]
		public DateTime CreateAt { get; set; }

		[Column("is_attachment"), NotNull]
		public bool IsAttachment { get; set; }

		[Column("update_at"), NotNull]
		public DateTime UpdateAt { get; set; }

		[Column("size"), NotNull]
		public long Size { get; set; }

		[Column("content_digest"), Nullable]
		public string ContentDigest { get; set; }

		[Column("summary"), Nullable]
		public string Summary { get; set; }

		[Column("user_id"), NotNull]
		public long UserId { get; set; }

		/// <summary>
		/// 1 marks a note to clear from the recycle bin, 2 a cleared one; unset reads as 0.
		/// </summary>
		[Column("status"), Nullable]
		public int Status { get; set; }
	}

	// <summary>
	// Таблица `q_note_attachment`
	// </summary>
	[Table("q_note_attachment")]
	public class QNoteAttachment
	{
		[Column("id"), PrimaryKey, NotNull]
		public long Id { get; set; }

		[Column("type"), NotNull]
		public long Type { get; set; }

		[Column("digest"), Nullable]
		public string Digest { get; set; }

		[Column("name"), Nullable]
		public string Name { get; set; }

		[Column("filename"), Nullable]
		public string Filename { get; set; }

		[Column("size"), NotNull]
		public long Size { get; set; }

		[Column("note_id"), NotNull]
		public long NoteId { get; set; }
	}

	// <summary>
	// Таблица `q_note_detail`
	// </summary>
	[Table("q_note_detail")]
	public class QNoteDetail
	{
		[Column("id"), PrimaryKey, NotNull]
		public long Id { get; set; }

		[Column("content"), NotNull]
		public string Content { get; set; }

		[Column("user_id"), NotNull]
		public long UserId { get; set; }
	}

	// <summary>
	// Таблица `q_tag`
	// </summary>
	[Table("q_tag")]
	public class QTag
	{
		[Column("id"), PrimaryKey, NotNull]
		public long Id { get; set; }

		[Column("tag"), Nullable]
		public string Tag { get; set; }

		[Column("create_at"), NotNull]
		public DateTime CreateAt { get; set; }

		[Column("update_at"), NotNull]
		public DateTime UpdateAt { get; set; }

		[Column("user_id"), NotNull]
		public long UserId { get; set; }
	}

	/// <summary>
	/// Each overload extends ITable&lt;T&gt; for one entity type, so the compiler picks the
	/// overload from the table's element type.
	/// </summary>
	public static class TableExtensions
	{
		public static LoginHistory Find(this ITable<LoginHistory> table, long Id)
		{
			// LinqToDB turns FirstOrDefault on an ITable into a query with a WHERE on the id
			// column, limited to one row. When no row has the given Id the result is null, so
			// callers must check it before use.
			return table.FirstOrDefault(t =>
				t.Id == Id);
		}

		public static QFolder Find(this ITable<QFolder> table, long Id)
		{
			return table.FirstOrDefault(t =>
				t.Id == Id);
		}

		public static QNote Find(this ITable<QNote> table, long Id)
		{
			return table.FirstOrDefault(t =>
				t.Id == Id);
		}

		public static QNoteAttachment Find(this ITable<QNoteAttachment> table, long Id)
		{
			return table.FirstOrDefault(t =>
				t.Id == Id);
		}

		public static QNoteDetail Find(this ITable<QNoteDetail> table, long Id)
		{
			return table.FirstOrDefault(t =>
				t.Id == Id);
		}

		public static QTag Find(this ITable<QTag> table, long Id)
		{
			return table.FirstOrDefault(t =>
				t.Id == Id);
		}
	}
} // end DataModels
