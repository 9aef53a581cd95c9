using System;
using System.Drawing;
using System.Windows.Forms;

namespace AFFilter {
	/// <summary>
	/// Listbox with multi drag-n-drop items feature
	/// </summary>
	public class MultiDDListBox : ListBox {

		private Point mousepos;
		private int lsindex;
		private int[] dragged;

		public MultiDDListBox() {
			this.AllowDrop=true;
		}
		
		protected override void OnMouseDown(MouseEventArgs e) {
			if((e.Button&MouseButtons.Left)!=0) {
				mousepos=e.Location;
			}
			else {
				mousepos=Point.Empty;
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			mousepos=Point.Empty;
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			if((e.Button&MouseButtons.Left)!=0 && mousepos!=Point.Empty) {
				// The drag starts only once the pointer leaves a DragSize box centred on its
				// current position, so small jitters during a click do not start a drag.
				Rectangle r=new Rectangle(e.X-SystemInformation.DragSize.Width/2,e.Y-SystemInformation.DragSize.Height/2,SystemInformation.DragSize.Width,SystemInformation.DragSize.Height);
				if(!r.Contains(mousepos) && this.SelectedItems.Count>0) {
					// Mono passes the pointer moves of the drag to this method too; the empty
					// position keeps them from starting a drag inside the drag.
					mousepos=Point.Empty;
					this.DoDragDrop(this,DragDropEffects.Move);
					// DoDragDrop blocks until the drag ends, so this reset runs afterwards.
					// Int32.MinValue means no marker is drawn, so the next drag repaints the whole
					// control first.
					lsindex=Int32.MinValue;
				}
			}
			base.OnMouseMove(e);
		}

		private int IndexFromPointEx(Point pos) {
			int i=this.IndexFromPoint(pos);
			if(i==-1) {
				if(this.ClientRectangle.Contains(pos)) {
					// A point inside the client area but below the last item maps to Count,
					// meaning the drop appends at the end.
					i=this.Items.Count;
				}
			}
			return i;
		}

		protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e) {
 			// handle keyboard events while dragging
			if(((e.KeyState&2)==2) || e.EscapePressed) {
				e.Action=DragAction.Cancel;
				mousepos=Point.Empty;
				this.Refresh();
			}
			else {
				Point pos=this.PointToClient(Control.MousePosition);
				int n=this.IndexFromPointEx(pos);
				// n is -1 only outside the client area. The scroll branches run then, or when the
				// index has not changed.
				if(n!=-1 && lsindex!=n) {
					// erase old insertmark if it exists
					// (the end position, Count, has no item rectangle and is erased with the whole control)
					if(lsindex>=0 && lsindex<this.Items.Count) {
						Rectangle r=GetItemRectangle(lsindex);
						// erase by causing a invalidated rectangle to be repainted
						this.Invalidate(new Rectangle(r.X, r.Y-2, r.Width, 4),true);
					}
					else {
						this.Invalidate();
					}
					
					// save new insert index
					lsindex=n;
					
					// retrieve rectangle for item
					Rectangle r2;
					if(n==this.Items.Count) {
						// For the end position, the marker goes one item-height below the last
						// item's rectangle.
						r2=GetItemRectangle(this.Items.Count-1);
						r2.Offset(0,r2.Height);
					}
					else {
						r2=GetItemRectangle(n);
					}
					
					// draws the insertmark at the item
					if(r2!=Rectangle.Empty) {
						Graphics g=this.CreateGraphics();
						Pen p=new Pen(SystemColors.WindowFrame);
						// The marker spans Y-2 to Y+1, the same 4-pixel band that is invalidated
						// when it is erased.
						g.DrawLine(p, r2.Left,r2.Y-2,r2.Left,r2.Y+1);
						g.DrawLine(p, r2.Left,r2.Y-1,r2.Right,r2.Y-1);
						g.DrawLine(p, r2.Left,r2.Y,r2.Right,r2.Y);
						g.DrawLine(p, r2.Right-1,r2.Y-2,r2.Right-1,r2.Y+1);
						p.Dispose();
						g.Dispose();
					}
				}
				// scroll up
				else if(pos.Y<0) this.TopIndex--;
				// scroll down
				else if(pos.Y>this.ClientSize.Height) this.TopIndex++;
			}
			base.OnQueryContinueDrag(e);
		}


		protected override void OnDragEnter(DragEventArgs drgevent) {
			// object must be of the same type
			if(drgevent.Data.GetDataPresent(typeof(MultiDDListBox)) && (MultiDDListBox)drgevent.Data.GetData(typeof(MultiDDListBox))==this) {
				drgevent.Effect=DragDropEffects.Move;
				// Mono extends the selection to the pointer before the drop, so the dragged
				// indices are kept here and put back in OnDragDrop.
				dragged=new int[this.SelectedIndices.Count];
				this.SelectedIndices.CopyTo(dragged,0);
			}
			base.OnDragEnter(drgevent);
		}

		public void ShiftSelection(int shift) {
			if (shift == 0)
				return;
			this.BeginUpdate();
			SelectedIndexCollection si = this.SelectedIndices;
			if (si.Count == 0) {
				this.EndUpdate();
				return;
			}

			int[] ai = new int[si.Count];
			// The indices are copied because SelectedIndices changes as items are removed and
			// reinserted.
			si.CopyTo(ai, 0); // copy selected indices to buffer
			ListBox.ObjectCollection oc = this.Items;
			object o;

			// shift BEGINNING with the last selected item
			bool atEdge;
			if (shift > 0)
				atEdge = ai[ai.Length - 1] + shift > oc.Count - 1;
			else
				atEdge = ai[0] + shift < 0;

			if (!atEdge) {
				if (shift > 0) {
					// Moving down starts from the last selected item so that moves do not change
					// the indices still to be processed. Moving up starts from the first for the
					// same reason.
					for (int i = ai.Length - 1; i >= 0; i--) {
						o = oc[ai[i]];
						oc.RemoveAt(ai[i]);
						oc.Insert(ai[i] + shift, o);
					}
				} else { // at this point, shift must be negative
					for (int i = 0; i < ai.Length; i++) {
						o = oc[ai[i]];
						oc.RemoveAt(ai[i]);
						oc.Insert(ai[i] + shift, o);
					}
				}
				// update selected indeces
				si.Clear();
				for (int i = 0; i < ai.Length; i++)
					si.Add(ai[i] + shift);
			}
			this.EndUpdate();
		}

		private void MoveSelection(int dropindex) {
            // puts selected items before item 'dropindex'
            this.BeginUpdate();
            SelectedIndexCollection si = this.SelectedIndices;
            int[] ai = new int[si.Count];
            si.CopyTo(ai, 0); // copies selected indices to buffer

            ListBox.ObjectCollection oc = this.Items;
            int i, j;
            int count = si.Count;
            object o;
            // takes selected items after 'dropindex' and puts them before 'dropindex'
            i = si.Count - 1;
            // Each index is read from the copy and moved down by the items already moved, because
            // Mono's ListBox does not shift the live selection when items are inserted.
            j = ai[i];
            while (j > dropindex) {
                o = oc[j];
                oc.RemoveAt(j);
                oc.Insert(dropindex, o);
                if (--i < 0)
                    break;
                j = ai[i] + count - 1 - i;
            }
            // takes selected items before 'dropindex' and puts them before 'dropindex'
            int shift = 0;
            i = 0;
            // Each item before the drop point is inserted at dropindex and then removed, so
            // dropindex stays the target. Later indices drop by the number already moved (shift).
            j = ai[i];
            while (j < dropindex) {
                o = oc[j];
                oc.Insert(dropindex, o);
                oc.RemoveAt(j);
                i++;
                shift++;
                if (i >= ai.Length)
                    break;
                j = ai[i] - shift;
            }
            // updates selected indeces array
            si.Clear();
            // For example, with A B C D E, B and E selected and dropindex 3, the list becomes A C
            // B E D and the selection becomes 2 and 3.
            for (i = 0; i < count; i++)
                si.Add((dropindex - shift) + i);
            this.EndUpdate();
		}

		protected override void OnDragDrop(DragEventArgs drgevent) {
			// if the source control is of type MultiDDBox (this) perform drag n drop of selected items
			if(drgevent.Data.GetDataPresent(typeof(MultiDDListBox))) {
				this.SelectedIndices.Clear();
				foreach(int i in dragged)
					this.SelectedIndices.Add(i);
				MoveSelection(lsindex);
			}
			base.OnDragDrop(drgevent);
		}
	}
}
