/*
 * A library menu entry with an optional "new" marker; when left-aligned, it shifts right by half
 * its rendered width and reports that shift from GetOffset.
 */
using UnityEngine;

public class MenuItemLibrary : MenuTextMenuItem
{
  [SerializeField] GameObject m_new;
  [SerializeField] bool m_alignLeft;

  bool m_isNew;

  Vector3 m_alignmentOffset = Vector3.zero;

  protected override void Start()
  {
    base.Start();

    if(m_alignLeft)
    {
      // For example, a renderer 4 units wide moves the item 2 units along x.
      m_alignmentOffset = new Vector3(gameObject.GetComponent<Renderer>().bounds.size.x * 0.5f, 0, 0);
      transform.position += m_alignmentOffset;
    }
  }

  public void SetNew(bool isNew)
  {
    m_isNew = isNew;

    if(m_new != null)
    {
      m_new.SetActive(m_isNew);
    }
  }

  public override Vector3 GetOffset()
  {
    return m_alignLeft ? m_alignmentOffset : Vector3.zero;
  }
}
