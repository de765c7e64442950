/* Marks the diagrams of the page as interactive once it has loaded. */
window.addEventListener('load', function () {
  Array.prototype.forEach.call(document.querySelectorAll('#SVGOuterWrapper svg'), function (svg) { svg.classList.add('interactive'); });
});
