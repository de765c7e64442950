/* Shows an element's data-tip text under the diagram when it is tapped. */
document.addEventListener('click', function (e) {
  var tip = e.target.getAttribute && e.target.getAttribute('data-tip');
  var box = document.getElementById('svgTip');
  if (tip && box) { box.textContent = tip; }
});
