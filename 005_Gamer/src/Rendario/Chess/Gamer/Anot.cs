using System;
using System.Collections.Generic;

namespace Rendario.Chess.Gamer
{
	/// <summary>
	/// Class represents a [modified for embedded comands] API to class ObjPos.
	/// </summary>
	public class Anot : ObjPos
	{

		/// <summary>
		/// Returned by AntGetType when the move, its set or the comment index is missing, so
		/// callers can tell absence from a stored type.
		/// </summary>
		const byte NotFoundTag = 255;
		/// <summary>
		/// GetMarkersComment treats a comment of either of these two types as the markers comment.
		/// </summary>
		const byte AnnAbsMark = 14;
		const byte AnnRelMark = 15;

		/// <summary>
		/// CommentSet represents an entity stored in an annotations array (Anot.Ant) with moves as indexes. 
		/// Contains list of comments and list of embedded commands.
		/// </summary>
		public class CommentSet
		{
			/// <summary>
			/// List of comments.
			/// </summary>
			public List<Comment> comments = new List<Comment>();

			/// <summary>
			/// List of embedded commands.
			/// </summary>
			public List<EmbeddedCommand> embeddedCommands = new List<EmbeddedCommand>();
			
			/// <summary>
			/// Initializes new instance of CommentSet
			/// </summary>
			public CommentSet()
			{
			}

			/// <summary>
			/// Initializes new instance of CommentSet using another instance as a source.
			/// Copies comments and embedded commands.
			/// </summary>
			/// <param name="from"></param>
			public CommentSet(CommentSet from)
			{
				// New Comment objects are created, so changing text or type on the copy leaves the
				// source unchanged.
				foreach (Comment c in from.comments)
				{
					comments.Add(new Comment(c.type, c.text));
				}
				foreach (EmbeddedCommand ec in from.embeddedCommands)
				{
					embeddedCommands.Add(new EmbeddedCommand(ec));
				}
			}
		}


		/// <summary>
		/// Comment represents a single text comment.
		/// </summary>
		public class Comment
		{
			/// <summary>
			/// Type of comment (text, marker, figure, etc.).
			/// </summary>
			public byte type;

			/// <summary>
			/// Content of comment.
			/// </summary>
			public string text;

			/// <summary>
			/// Initializes new instance of Comment.
			/// </summary>
			/// <param name="type"></param>
			/// <param name="text"></param>
			public Comment(byte type, string text)
			{
				this.type = type;
				this.text = text;
			}
		}


		/// <summary>
		/// Initializes new instance of Anot class.
		/// </summary>
		public Anot()
		{
		}

		/// <summary>
		/// Initializes new instance of Anot class using another instance as a source.
		/// All data is copied.
		/// </summary>
		/// <param name="from">Instance used as a source</param>
		public Anot(Anot from) : base(from)
		{
		}
		

		public void AntAddComment(int Count, byte flag, string text)
		{
			// Counts above MaxCounter are ignored; Count is expected to be non-negative.
			if (Count > MaxCounter) return;
			CommentSet cs = Ant[Count];
			// Ant holds null for moves without annotations, so the set is created on the first
			// addition.
			if (cs == null)
				cs = new CommentSet();
			cs.comments.Add(new Comment(flag, text));
			// The store is needed when the set was just created; for an existing set it rewrites
			// the same reference.
			Ant[Count] = cs;
		}


		public int AntGetCommentCount(int Count)
		{
			if (Count > MaxCounter) return 0;
			CommentSet cs = Ant[Count];
			if (cs == null) return 0;
			return cs.comments.Count;
		}

		public string AntGetComment(int Count, int n)
		{
			if (Count > MaxCounter) return null;
			CommentSet cs = Ant[Count];
			if (cs == null) return null;
			if (n >= cs.comments.Count) return null;
			return cs.comments[n].text;
		}

		public void AntRemoveComment(int Count, int n)
		{
			if (Count > MaxCounter) return;
			CommentSet cs = Ant[Count];
			if (cs == null) return;
			if (n >= cs.comments.Count) return;
			cs.comments.RemoveAt(n);
		}


		public void AntChangeComment(int Count, int n, string newComment)
		{
			if (Count > MaxCounter) return;
			CommentSet cs = Ant[Count];
			if (cs == null) return;
			if (n >= cs.comments.Count) return;
			cs.comments[n].text = newComment;
		}


		public void AntChangeType(int Count, int n, byte newType)
		{
			if (Count > MaxCounter) return;
			CommentSet cs = Ant[Count];
			if (cs == null) return;
			if (n >= cs.comments.Count) return;
			cs.comments[n].type = newType;
		}


		public byte AntGetType(int Count, int n)
		{
			if (Count > MaxCounter) return NotFoundTag;
			CommentSet cs = Ant[Count];
			if (cs == null) return NotFoundTag;
			if (n >= cs.comments.Count) return NotFoundTag;
			return cs.comments[n].type;
		}


		/// <summary>
		/// The Ln methods address the move at the current line position, LC[LnCur], through the Ant
		/// methods.
		/// </summary>
		public void LnAddComment(byte flag, string text)
		{
			AntAddComment(LC[LnCur], flag, text);
		}

		public byte LnGetType(int n)
		{
			return AntGetType(LC[LnCur], n);
		}

		public string LnGetComment(int n)
		{
			return AntGetComment(LC[LnCur], n);
		}

		public int LnGetCommentCount()
		{
			return AntGetCommentCount(LC[LnCur]);
		}


		/// <summary>
		/// Returns markers comment of specified move.
		/// </summary>
		/// <param name="Count">Counter of requested move.</param>
		/// <returns>Content of markers comment.</returns>
		public string GetMarkersComment(int Count)
		{
			// Only the first comment of either marker type is returned; later ones are never seen
			// here, and null means none.
			int N = AntGetCommentCount(Count);
			for (int i = 0; i < N; i++)
			{
				byte type = AntGetType(Count, i);
				if (type == AnnAbsMark || type == AnnRelMark)
					return AntGetComment(Count, i);
			}
			return null;
		}


		/// <summary>
		/// Returns markers comment of a current move.
		/// </summary>
		/// <returns>Content of markers comment.</returns>
		public string LnGetMarkersComment()
		{
			return GetMarkersComment(LC[LnCur]);
		}


		public void AntAddEmbeddedCommand(int Count, string text)
		{
			if (Count > MaxCounter) return;
			// Any exception from building the command is swallowed before Ant is touched, so text
			// that fails adds nothing.
			try
			{
				EmbeddedCommand ec = new EmbeddedCommand(text);
				CommentSet cs = Ant[Count];
				if (cs == null)
					cs = new CommentSet();
				cs.embeddedCommands.Add(ec);
				Ant[Count] = cs;
			}
			catch
			{
				return;
			}
		}

		public int AntGetEmbeddedCommandsCount(int Count)
		{
			if (Count > MaxCounter) return 0;
			CommentSet cs = Ant[Count];
			if (cs == null) return 0;
			return cs.embeddedCommands.Count;
		}


		public EmbeddedCommand AntGetEmbeddedCommand(int Count, int n)
		{
			if (Count > MaxCounter) return null;
			CommentSet cs = Ant[Count];
			if (cs == null) return null;
			if (n >= cs.embeddedCommands.Count) return null;
			return cs.embeddedCommands[n];
		}


		public void LnAddEmbeddedCommand(string text)
		{
			AntAddEmbeddedCommand(LC[LnCur], text);
		}

		public EmbeddedCommand LnGetEmbeddedCommand(int n)
		{
			return AntGetEmbeddedCommand(LC[LnCur], n);
		}

		public int LnGetEmbeddedCommandsCount()
		{
			return AntGetEmbeddedCommandsCount(LC[LnCur]);
		}
	}
}
